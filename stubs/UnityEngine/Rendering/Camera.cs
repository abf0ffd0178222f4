// Stand-in for UnityEngine.Camera (Unity rendering): an orthographic view (orthographicSize, aspect) that decides renderer visibility; draws nothing.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        static Camera() => Visibility.Hook();

        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; } = true;
        /// <summary>Width over height of the view; a 1920x1080 screen by default.</summary>
        public float aspect { get; set; } = 16f / 9f;

        /// <summary>The world rectangle the camera sees.</summary>
        internal Rect View
        {
            get
            {
                Vector3 p = transform.position;
                float h = orthographicSize, w = h * aspect;
                return new Rect(p.x - w, p.y - h, 2f * w, 2f * h);
            }
        }
    }
}
