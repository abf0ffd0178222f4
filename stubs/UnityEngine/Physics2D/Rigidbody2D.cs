// Stand-in for UnityEngine.Rigidbody2D, ForceMode2D and RigidbodyType2D (Unity 2D physics): a body moved by PhysicsWorld2D each fixed step.
using System;

namespace UnityEngine
{
    public enum ForceMode2D { Force = 0, Impulse = 1 }
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    public sealed class Rigidbody2D : Component
    {
        static Rigidbody2D() => PhysicsWorld2D.Hook();

        RigidbodyType2D _bodyType = RigidbodyType2D.Dynamic;
        [NonSerialized] Vector2 _linearVelocity;
        [NonSerialized] float _angularVelocity;
        [NonSerialized] internal Vector2 force;
        [NonSerialized] internal Vector2? movePosition;
        [NonSerialized] internal float? moveRotation;

        public float mass { get; set; } = 1f;
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public float gravityScale { get; set; } = 1f;
        public bool simulated { get; set; } = true;
        public PhysicsMaterial2D sharedMaterial { get; set; }

        public RigidbodyType2D bodyType
        {
            get => _bodyType;
            set
            {
                if (_bodyType == value) return;
                _bodyType = value;
                force = Vector2.zero;
                if (value == RigidbodyType2D.Static) { _linearVelocity = Vector2.zero; _angularVelocity = 0f; }
            }
        }

        public Vector2 linearVelocity
        {
            get => _linearVelocity;
            set { if (_bodyType != RigidbodyType2D.Static) _linearVelocity = value; }
        }

        public float angularVelocity
        {
            get => _angularVelocity;
            set { if (_bodyType != RigidbodyType2D.Static) _angularVelocity = value; }
        }

        /// <summary>The body's position is its transform's position.</summary>
        public Vector2 position
        {
            get => transform.position;
            set { Vector3 p = transform.position; transform.position = new Vector3(value.x, value.y, p.z); }
        }

        /// <summary>The body's angle in degrees is its transform's z rotation.</summary>
        public float rotation
        {
            get => transform.eulerAngles.z;
            set => transform.rotation = Quaternion.Euler(0f, 0f, value);
        }

        internal float InverseMass => _bodyType == RigidbodyType2D.Dynamic ? 1f / (mass > 0f ? mass : 1f) : 0f;

        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (_bodyType != RigidbodyType2D.Dynamic || !simulated) return;
            if (mode == ForceMode2D.Impulse) _linearVelocity += force * InverseMass;
            else this.force += force;
        }

        /// <summary>Moves the body to the position in the next physics step.</summary>
        public void MovePosition(Vector2 position) => movePosition = position;

        /// <summary>Turns the body to the angle in the next physics step.</summary>
        public void MoveRotation(float angle) => moveRotation = angle;

        /// <summary>A sleeping body stops: its velocities and pending forces are cleared.</summary>
        public void Sleep()
        {
            _linearVelocity = Vector2.zero;
            _angularVelocity = 0f;
            force = Vector2.zero;
        }

        /// <summary>One fixed step of motion: forces, gravity and damping for dynamic bodies, then velocity or MovePosition/MoveRotation.</summary>
        internal void Integrate(float dt)
        {
            if (_bodyType == RigidbodyType2D.Static) { force = Vector2.zero; movePosition = null; moveRotation = null; return; }
            if (_bodyType == RigidbodyType2D.Dynamic)
            {
                _linearVelocity += (Physics2D.gravity * gravityScale + force * InverseMass) * dt;
                _linearVelocity *= 1f / (1f + dt * linearDamping);
                _angularVelocity *= 1f / (1f + dt * angularDamping);
            }
            force = Vector2.zero;

            if (movePosition.HasValue) { position = movePosition.Value; movePosition = null; }
            else if (_linearVelocity != Vector2.zero) position += _linearVelocity * dt;

            if (moveRotation.HasValue) { rotation = moveRotation.Value; moveRotation = null; }
            else if (_angularVelocity != 0f) rotation += _angularVelocity * dt;
        }
    }
}
