// Stand-in for Pathfinding.Seeker, Path and OnPathDelegate (A* Pathfinding Project): a path is a straight line from start to end through a waypoint per unit (a grid graph's nodes), handed back on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public class Path
    {
        public bool error;
        public List<Vector3> vectorPath = new List<Vector3>();
    }

    public class Seeker : MonoBehaviour
    {
        [NonSerialized] Path _pending;
        [NonSerialized] OnPathDelegate _callback;

        /// <summary>True when no path request is waiting for its callback.</summary>
        public bool IsDone() => _pending == null;

        /// <summary>Starts a path request (replacing a waiting one); the callback gets it in this Seeker's next Update.</summary>
        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
        {
            var path = new Path();
            int steps = Mathf.Max(1, Mathf.CeilToInt(Vector3.Distance(start, end)));
            for (int i = 0; i <= steps; i++) path.vectorPath.Add(Vector3.Lerp(start, end, i / (float)steps));
            _pending = path;
            _callback = callback;
            return path;
        }

        void Update()
        {
            if (_pending == null) return;
            Path path = _pending;
            OnPathDelegate callback = _callback;
            _pending = null;
            _callback = null;
            callback?.Invoke(path);
        }
    }
}
