// Stand-in for UnityEngine.Sprite (Unity 2D): a blank placeholder made by Sprite.Create; rect in pixels, bounds in world units.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        /// <summary>Local bounds in world units around the pivot.</summary>
        public Bounds bounds
        {
            get
            {
                Vector2 size = rect.size / pixelsPerUnit;
                Vector2 center = new Vector2((0.5f - pivot.x / rect.width) * size.x, (0.5f - pivot.y / rect.height) * size.y);
                return new Bounds(center, size);
            }
        }

        /// <summary>Makes a sprite from a region of a texture; pivot is relative (0..1) as in Unity; rect.width/height must be above 0.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
    }
}
