// Stand-in for UnityEngine.Collision2D and ContactPoint2D (Unity 2D physics): what OnCollision*2D receives.
namespace UnityEngine
{
    public struct ContactPoint2D
    {
        internal ContactPoint2D(Vector2 point, Vector2 normal) { this.point = point; this.normal = normal; }

        public Vector2 point { get; }
        /// <summary>Points from the other collider toward the one receiving the message.</summary>
        public Vector2 normal { get; }
    }

    public class Collision2D
    {
        readonly ContactPoint2D[] _contacts;

        internal Collision2D(Collider2D collider, Collider2D otherCollider, ContactPoint2D[] contacts)
        {
            this.collider = collider;
            this.otherCollider = otherCollider;
            rigidbody = collider.attachedRigidbody;
            otherRigidbody = otherCollider.attachedRigidbody;
            _contacts = contacts;
        }

        /// <summary>The other collider.</summary>
        public Collider2D collider { get; }
        /// <summary>The collider of the object receiving the message.</summary>
        public Collider2D otherCollider { get; }
        public Rigidbody2D rigidbody { get; }
        public Rigidbody2D otherRigidbody { get; }
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
        public Transform transform => rigidbody != null ? rigidbody.transform : collider.transform;
        public int contactCount => _contacts.Length;
        public ContactPoint2D GetContact(int index) => _contacts[index];
    }
}
