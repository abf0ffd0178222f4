// Stand-in for Unity's 2D physics simulation (Box2D inside Unity): each fixed step moves bodies, pushes solid contacts apart and sends the trigger/collision 2D messages.
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class PhysicsWorld2D
    {
        /// <summary>Solid shapes this close count as touching, so resting contacts stay (Stay) instead of flickering (Exit/Enter).</summary>
        const float Skin = 0.01f;

        sealed class Entry
        {
            public Collider2D collider;
            public Rigidbody2D body;
            public RigidbodyType2D type;
            public Shape2D shape;
        }

        sealed class Contact
        {
            public Collider2D a, b;
            public bool trigger;
            public Vector2 normal, point;
        }

        static Dictionary<(int, int, bool), Contact> _contacts = new Dictionary<(int, int, bool), Contact>();

        static PhysicsWorld2D()
        {
            Engine.ResetHooks += OnReset;
            Engine.FixedStepped += Step;
        }

        /// <summary>Touching this class subscribes the simulation to the engine loop.</summary>
        internal static void Hook() { }

        static void OnReset()
        {
            _contacts.Clear();
            Physics2D.ResetSettings();
            Engine.FixedStepped -= Step;
            Engine.FixedStepped += Step;
        }

        /// <summary>Colliders in the simulation: enabled, active, on no body or on a simulated one.</summary>
        internal static List<Collider2D> LiveColliders()
        {
            var list = new List<Collider2D>();
            foreach (GameObject g in Engine.GameObjects)
            {
                if (!g.InScene || !g.activeInHierarchy) continue;
                foreach (Component c in g.components)
                {
                    if (!(c is Collider2D col) || c.destroyed || !col.enabled) continue;
                    Rigidbody2D rb = col.attachedRigidbody;
                    if (rb is null || rb.simulated) list.Add(col);
                }
            }
            return list;
        }

        static void Step()
        {
            float dt = Time.fixedDeltaTime;
            var bodies = new List<Rigidbody2D>();
            foreach (GameObject g in Engine.GameObjects)
            {
                if (!g.InScene || !g.activeInHierarchy) continue;
                foreach (Component c in g.components)
                    if (c is Rigidbody2D rb && !c.destroyed && rb.simulated) bodies.Add(rb);
            }
            foreach (Rigidbody2D rb in bodies) rb.Integrate(dt);

            var entries = new List<Entry>();
            var byBody = new Dictionary<Rigidbody2D, List<Entry>>();
            foreach (Collider2D col in LiveColliders())
            {
                Rigidbody2D rb = col.attachedRigidbody;
                var e = new Entry { collider = col, body = rb, type = rb is null ? RigidbodyType2D.Static : rb.bodyType, shape = col.WorldShape() };
                entries.Add(e);
                if (rb is null) continue;
                if (!byBody.TryGetValue(rb, out List<Entry> list)) byBody[rb] = list = new List<Entry>();
                list.Add(e);
            }
            entries.Sort((x, y) => x.shape.min.x.CompareTo(y.shape.min.x));

            var now = new Dictionary<(int, int, bool), Contact>();
            for (int i = 0; i < entries.Count; i++)
            {
                Entry a = entries[i];
                for (int j = i + 1; j < entries.Count && entries[j].shape.min.x <= a.shape.max.x + Skin; j++)
                {
                    Entry b = entries[j];
                    if (!(a.body is null) && ReferenceEquals(a.body, b.body)) continue;
                    if (b.shape.min.y > a.shape.max.y + Skin || a.shape.min.y > b.shape.max.y + Skin) continue;
                    // Pairs are tested whatever their layers, whereas Unity skips pairs whose
                    // layers are set to ignore each other in its layer collision matrix.
                    bool trigger = a.collider.isTrigger || b.collider.isTrigger;
                    // Triggers need a moving (dynamic or kinematic) body on one side; solid contacts need a dynamic one.
                    if (trigger ? a.type == RigidbodyType2D.Static && b.type == RigidbodyType2D.Static
                                : a.type != RigidbodyType2D.Dynamic && b.type != RigidbodyType2D.Dynamic) continue;
                    Shape2D.Collide(a.shape, b.shape, out Vector2 normal, out float penetration, out Vector2 point);
                    if (trigger ? penetration <= 0f : penetration <= -Skin) continue;
                    if (!trigger) Resolve(a, b, normal, penetration, byBody);
                    int ida = a.collider.GetInstanceID(), idb = b.collider.GetInstanceID();
                    now[(Mathf.Min(ida, idb), Mathf.Max(ida, idb), trigger)] = new Contact { a = a.collider, b = b.collider, trigger = trigger, normal = normal, point = point };
                }
            }

            var old = _contacts;
            _contacts = now;
            foreach (var pair in old)
                if (!now.ContainsKey(pair.Key)) Send(pair.Value, "Exit");
            foreach (var pair in now)
                Send(pair.Value, old.ContainsKey(pair.Key) ? "Stay" : "Enter");
        }

        /// <summary>Pushes dynamic bodies out of the contact and takes away their approach speed, bounced back by the larger bounciness.</summary>
        static void Resolve(Entry a, Entry b, Vector2 normal, float penetration, Dictionary<Rigidbody2D, List<Entry>> byBody)
        {
            // Unlike Unity, contacts here apply no friction and no turning: no material's friction
            // is read, and only linear velocity and position change.
            float ia = a.body is null ? 0f : a.body.InverseMass, ib = b.body is null ? 0f : b.body.InverseMass;
            float sum = ia + ib;
            if (sum <= 0f) return;
            // The whole penetration is removed in one step, split by inverse mass, while Unity
            // leaves a small overlap and pushes bodies apart over several steps. For example, two
            // 1 kg bodies overlapping by 0.2 each move 0.1.
            if (penetration > 0f)
            {
                Vector2 correction = normal * (penetration / sum);
                if (ia > 0f) { a.body.position -= correction * ia; Refresh(a.body, byBody); }
                if (ib > 0f) { b.body.position += correction * ib; Refresh(b.body, byBody); }
            }
            Vector2 va = a.body is null ? Vector2.zero : a.body.linearVelocity, vb = b.body is null ? Vector2.zero : b.body.linearVelocity;
            float approach = Vector2.Dot(vb - va, normal);
            if (approach >= 0f) return;
            float impulse = -(1f + Mathf.Max(Bounciness(a), Bounciness(b))) * approach / sum;
            if (ia > 0f) a.body.linearVelocity = va - normal * (impulse * ia);
            if (ib > 0f) b.body.linearVelocity = vb + normal * (impulse * ib);
        }

        static float Bounciness(Entry e)
        {
            PhysicsMaterial2D m = e.collider.sharedMaterial;
            if (m is null && !(e.body is null)) m = e.body.sharedMaterial;
            return m is null ? 0f : m.bounciness;
        }

        static void Refresh(Rigidbody2D body, Dictionary<Rigidbody2D, List<Entry>> byBody)
        {
            foreach (Entry e in byBody[body]) e.shape = e.collider.WorldShape();
        }

        static readonly ContactPoint2D[] NoContacts = new ContactPoint2D[0];

        static void Send(Contact c, string phase)
        {
            if (c.trigger)
            {
                Deliver(c.a, "OnTrigger" + phase + "2D", c.b);
                Deliver(c.b, "OnTrigger" + phase + "2D", c.a);
                return;
            }
            bool exit = phase == "Exit";
            // Each collision message carries one contact point, where Unity can report two for a
            // box face.
            Deliver(c.a, "OnCollision" + phase + "2D", new Collision2D(c.b, c.a, exit ? NoContacts : new[] { new ContactPoint2D(c.point, -c.normal) }));
            Deliver(c.b, "OnCollision" + phase + "2D", new Collision2D(c.a, c.b, exit ? NoContacts : new[] { new ContactPoint2D(c.point, c.normal) }));
        }

        /// <summary>Unity sends these to the collider's GameObject and to its body's GameObject when that is another one.</summary>
        static void Deliver(Collider2D self, string message, object arg)
        {
            if (self == null) return;
            GameObject go = self.gameObject;
            if (go.activeInHierarchy) Engine.SendMessage(go, message, arg);
            Rigidbody2D rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != go && rb.gameObject.activeInHierarchy) Engine.SendMessage(rb.gameObject, message, arg);
        }
    }
}
