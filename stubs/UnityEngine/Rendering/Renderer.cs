// Stand-in for UnityEngine.Renderer, SpriteRenderer and MeshRenderer (Unity rendering): keep what is set, draw nothing; OnBecameVisible/OnBecameInvisible from camera views.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        static Renderer() => Visibility.Hook();

        Material _material;
        [NonSerialized] bool _materialIsOwn;
        [NonSerialized] internal bool visible;

        public bool enabled { get; set; } = true;

        /// <summary>This renderer's own material: the first read copies the shared one (or makes a blank one), as Unity does.</summary>
        public Material material
        {
            get
            {
                if (!_materialIsOwn)
                {
                    _material = _material is null ? new Material((Shader)null) : new Material(_material);
                    _materialIsOwn = true;
                }
                return _material;
            }
            set { _material = value; _materialIsOwn = true; }
        }

        /// <summary>World bounds; a renderer without a shape is a point at its position.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>Local bounds turned and scaled into world space (axis-aligned).</summary>
        internal Bounds WorldBounds(Bounds local)
        {
            Vector3 s = transform.lossyScale;
            float hx = Mathf.Abs(local.extents.x * s.x), hy = Mathf.Abs(local.extents.y * s.y);
            float a = transform.eulerAngles.z * Mathf.Deg2Rad, c = Mathf.Abs(Mathf.Cos(a)), n = Mathf.Abs(Mathf.Sin(a));
            return new Bounds(transform.TransformPoint(local.center), new Vector3(2f * (c * hx + n * hy), 2f * (n * hx + c * hy), 0f));
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }

        public override Bounds bounds => sprite is null ? base.bounds : WorldBounds(sprite.bounds);
    }

    public class MeshRenderer : Renderer { }
}
