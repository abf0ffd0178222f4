// Stand-in for UnityEngine.PhysicsMaterial2D (Unity 2D physics): bounciness and friction of a collider or body.
namespace UnityEngine
{
    public sealed class PhysicsMaterial2D : Object
    {
        public PhysicsMaterial2D() { }
        public PhysicsMaterial2D(string name) { this.name = name; }

        public float bounciness { get; set; }
        public float friction { get; set; } = 0.4f;
    }
}
