// Stand-in for UnityEngine.Physics2D (Unity 2D physics): gravity and the queries the game makes (OverlapCircle(All), Raycast) with layer masks; triggers are hit too.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        static readonly Vector2 DefaultGravity = new Vector2(0f, -9.81f);

        static Physics2D() => PhysicsWorld2D.Hook();

        public static Vector2 gravity { get; set; } = DefaultGravity;

        internal static void ResetSettings() => gravity = DefaultGravity;

        static bool InMask(Collider2D c, int layerMask) => (layerMask & (1 << c.gameObject.layer)) != 0;

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            // Each query reads the colliders' current transforms. Unity, with autoSyncTransforms
            // off (its default), sees transform changes only after the next simulation step or a
            // SyncTransforms call.
            foreach (Collider2D c in PhysicsWorld2D.LiveColliders())
                if (InMask(c, layerMask) && c.WorldShape().OverlapsCircle(point, radius)) return c;
            return null;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            var found = new List<Collider2D>();
            foreach (Collider2D c in PhysicsWorld2D.LiveColliders())
                if (InMask(c, layerMask) && c.WorldShape().OverlapsCircle(point, radius)) found.Add(c);
            return found.ToArray();
        }

        /// <summary>The nearest hit along the ray; a collider the ray starts inside is hit at distance 0 (Unity's queriesStartInColliders).</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            Vector2 dir = direction.normalized;
            if (dir == Vector2.zero) return default;
            RaycastHit2D best = default;
            float bestDistance = distance;
            foreach (Collider2D c in PhysicsWorld2D.LiveColliders())
            {
                if (!InMask(c, layerMask)) continue;
                float t = c.WorldShape().Raycast(origin, dir, out Vector2 normal);
                if (t < 0f || t > bestDistance || best.collider != null && t == bestDistance) continue;
                bestDistance = t;
                best = new RaycastHit2D(c, origin + dir * t, normal, t);
            }
            return best;
        }
    }
}
