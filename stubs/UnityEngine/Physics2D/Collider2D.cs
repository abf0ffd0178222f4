// Stand-in for UnityEngine.Collider2D, CircleCollider2D and BoxCollider2D (Unity 2D physics): world shapes (boxes as axis-aligned bounds of the turned box).
using System;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        static Collider2D() => PhysicsWorld2D.Hook();

        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public PhysicsMaterial2D sharedMaterial { get; set; }

        public Rigidbody2D attachedRigidbody => gameObjectValue.GetComponentInParent<Rigidbody2D>(true);

        public Bounds bounds
        {
            get
            {
                Shape2D s = WorldShape();
                return new Bounds(new Vector3(s.center.x, s.center.y, transform.position.z), (Vector3)(s.max - s.min));
            }
        }

        internal Vector2 WorldCenter => transform.TransformPoint(offset);
        /// <summary>
        /// Unity does not let a bare Collider2D be added as a component, but in this stub one has a
        /// zero-size box shape at its offset.
        /// </summary>
        internal virtual Shape2D WorldShape() => Shape2D.Box(WorldCenter, Vector2.zero);
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override Shape2D WorldShape()
        {
            Vector3 s = transform.lossyScale;
            return Shape2D.Circle(WorldCenter, radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)));
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        /// <summary>
        /// Unity keeps a turned box as an oriented shape, but here contacts, overlaps and raycasts
        /// all use this enclosing axis-aligned box. For example, a 1×1 box turned 45° reaches about
        /// 0.71 from its centre on each axis instead of 0.5.
        /// </summary>
        internal override Shape2D WorldShape()
        {
            Vector3 s = transform.lossyScale;
            float hx = Mathf.Abs(size.x * s.x) * 0.5f, hy = Mathf.Abs(size.y * s.y) * 0.5f;
            float a = transform.eulerAngles.z * Mathf.Deg2Rad, c = Mathf.Abs(Mathf.Cos(a)), n = Mathf.Abs(Mathf.Sin(a));
            return Shape2D.Box(WorldCenter, new Vector2(c * hx + n * hy, n * hx + c * hy));
        }
    }

    /// <summary>A collider's shape in world space: a circle or an axis-aligned box.</summary>
    internal struct Shape2D
    {
        public bool isCircle;
        public Vector2 center;
        public float radius;
        public Vector2 half;

        public static Shape2D Circle(Vector2 c, float r) => new Shape2D { isCircle = true, center = c, radius = r, half = new Vector2(r, r) };
        public static Shape2D Box(Vector2 c, Vector2 half) => new Shape2D { center = c, half = half };
        public Vector2 min => center - half;
        public Vector2 max => center + half;

        /// <summary>Contact between a and b: normal from a toward b, penetration (negative: the gap), a contact point.</summary>
        public static void Collide(in Shape2D a, in Shape2D b, out Vector2 normal, out float penetration, out Vector2 point)
        {
            if (a.isCircle && b.isCircle)
            {
                Vector2 d = b.center - a.center;
                float dist = d.magnitude;
                normal = dist > 1e-6f ? d / dist : Vector2.up;
                penetration = a.radius + b.radius - dist;
                point = a.center + normal * (a.radius - penetration * 0.5f);
            }
            else if (a.isCircle) CircleBox(a, b, out normal, out penetration, out point);
            else if (b.isCircle) { CircleBox(b, a, out normal, out penetration, out point); normal = -normal; }
            else
            {
                Vector2 d = b.center - a.center;
                float ox = a.half.x + b.half.x - Mathf.Abs(d.x), oy = a.half.y + b.half.y - Mathf.Abs(d.y);
                if (ox < oy) { normal = new Vector2(d.x < 0f ? -1f : 1f, 0f); penetration = ox; }
                else { normal = new Vector2(0f, d.y < 0f ? -1f : 1f); penetration = oy; }
                if (ox < 0f && oy < 0f) penetration = -Mathf.Sqrt(ox * ox + oy * oy);
                // Unity's box-against-box contacts can carry two points, while this gives one: the
                // middle of the area where the two boxes overlap.
                Vector2 lo = Vector2.Max(a.min, b.min), hi = Vector2.Min(a.max, b.max);
                point = (lo + hi) * 0.5f;
            }
        }

        static void CircleBox(in Shape2D c, in Shape2D box, out Vector2 normal, out float penetration, out Vector2 point)
        {
            Vector2 lo = box.min, hi = box.max, p = c.center;
            Vector2 closest = new Vector2(Mathf.Clamp(p.x, lo.x, hi.x), Mathf.Clamp(p.y, lo.y, hi.y));
            if (closest == p)
            {
                // Centre inside the box: leave through the nearest face.
                float left = p.x - lo.x, right = hi.x - p.x, down = p.y - lo.y, up = hi.y - p.y;
                float m = Mathf.Min(left, right, down, up);
                if (m == left) { normal = Vector2.right; point = new Vector2(lo.x, p.y); }
                else if (m == right) { normal = Vector2.left; point = new Vector2(hi.x, p.y); }
                else if (m == down) { normal = Vector2.up; point = new Vector2(p.x, lo.y); }
                else { normal = Vector2.down; point = new Vector2(p.x, hi.y); }
                penetration = c.radius + m;
                return;
            }
            Vector2 d = closest - p;
            float dist = d.magnitude;
            normal = d / dist;
            penetration = c.radius - dist;
            point = closest;
        }

        public bool OverlapsCircle(Vector2 p, float r)
        {
            Collide(Circle(p, r), this, out _, out float pen, out _);
            return pen >= 0f;
        }

        /// <summary>Distance along a unit direction at which the ray enters the shape; 0 when it starts inside; -1 when it misses.</summary>
        public float Raycast(Vector2 origin, Vector2 dir, out Vector2 normal)
        {
            normal = -dir;
            if (isCircle)
            {
                Vector2 m = origin - center;
                float c = Vector2.Dot(m, m) - radius * radius;
                if (c <= 0f) return 0f;
                float b = Vector2.Dot(m, dir), disc = b * b - c;
                if (b > 0f || disc < 0f) return -1f;
                float t = -b - Mathf.Sqrt(disc);
                normal = (origin + dir * t - center).normalized;
                return t;
            }
            Vector2 lo = min, hi = max;
            if (origin.x >= lo.x && origin.x <= hi.x && origin.y >= lo.y && origin.y <= hi.y) return 0f;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            Vector2 n = Vector2.zero;
            for (int i = 0; i < 2; i++)
            {
                if (Math.Abs(dir[i]) < 1e-9f)
                {
                    if (origin[i] < lo[i] || origin[i] > hi[i]) return -1f;
                    continue;
                }
                float t1 = (lo[i] - origin[i]) / dir[i], t2 = (hi[i] - origin[i]) / dir[i];
                float sign = -1f;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; sign = 1f; }
                if (t1 > tMin) { tMin = t1; n = Vector2.zero; n[i] = sign; }
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax) return -1f;
            }
            if (tMin < 0f) return -1f;
            normal = n;
            return tMin;
        }
    }
}
