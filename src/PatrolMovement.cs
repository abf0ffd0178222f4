/*
 * Loops an agent through its waypoints in order: it starts at the first in Start and moves to the
 * next, wrapping around, each time the base class reports a finished path.
 */
using UnityEngine;

public class PatrolMovement : PhysicsBasedMovement
{
    [SerializeField] private Transform[] _waypoints; 
    private int _currentWaypointIndex = 0; 

    private void Start()
    {
        if (_waypoints.Length > 0)
        {
            StartPath(_waypoints[_currentWaypointIndex].position);
        }
    }

    protected override void OnPathComplete()
    {
        _currentWaypointIndex = (_currentWaypointIndex + 1) % _waypoints.Length;
        StartPath(_waypoints[_currentWaypointIndex].position);
    }
}
