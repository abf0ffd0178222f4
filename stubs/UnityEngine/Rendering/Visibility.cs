// Stand-in for Unity's camera culling callbacks: at each frame end a renderer inside an enabled camera's view gets OnBecameVisible, one that leaves all views (or is disabled) OnBecameInvisible.
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Visibility
    {
        static Visibility()
        {
            Engine.ResetHooks += OnReset;
            Engine.FrameEnded += Update;
        }

        /// <summary>Touching this class subscribes the visibility check to the engine loop.</summary>
        internal static void Hook() { }

        static void OnReset()
        {
            Engine.FrameEnded -= Update;
            Engine.FrameEnded += Update;
        }

        static void Update()
        {
            var views = new List<Rect>();
            var renderers = new List<Renderer>();
            foreach (GameObject g in Engine.GameObjects)
            {
                if (!g.InScene) continue;
                bool active = g.activeInHierarchy;
                foreach (Component c in g.components)
                {
                    if (c.destroyed) continue;
                    if (c is Camera cam && active && cam.enabled) views.Add(cam.View);
                    else if (c is Renderer r)
                    {
                        if (active) renderers.Add(r);
                        else r.visible = false; // an inactive object gets no message
                    }
                }
            }
            foreach (Renderer r in renderers)
            {
                bool now = false;
                if (r.enabled)
                {
                    Bounds b = r.bounds;
                    foreach (Rect v in views)
                        if (b.max.x >= v.xMin && b.min.x <= v.xMax && b.max.y >= v.yMin && b.min.y <= v.yMax) { now = true; break; }
                }
                if (now == r.visible) continue;
                r.visible = now;
                if (r.gameObject.activeInHierarchy) Engine.SendMessage(r.gameObject, now ? "OnBecameVisible" : "OnBecameInvisible");
            }
        }
    }
}
