// Stand-in for UnityEngine.RaycastHit2D (Unity 2D physics): a Physics2D.Raycast result; false when nothing was hit.
namespace UnityEngine
{
    public struct RaycastHit2D
    {
        internal RaycastHit2D(Collider2D collider, Vector2 point, Vector2 normal, float distance)
        {
            this.collider = collider; this.point = point; this.normal = normal; this.distance = distance;
        }

        public Collider2D collider { get; }
        public Vector2 point { get; }
        public Vector2 normal { get; }
        public float distance { get; }

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }
}
