// Stand-in for UnityEngine.Cursor and CursorLockMode (Unity engine core): keeps what the game sets; there is no pointer.
namespace UnityEngine
{
    public enum CursorLockMode { None = 0, Locked = 1 }

    public static class Cursor
    {
        static Cursor() { Engine.ResetHooks += () => { visible = true; lockState = CursorLockMode.None; }; }

        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }
}
