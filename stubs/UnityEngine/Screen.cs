// Stand-in for UnityEngine.Screen, Resolution and FullScreenMode (Unity engine core): a list of display modes (a test may set another); the size and mode the game sets are kept.
namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, Windowed = 3 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public override string ToString() => $"{width} x {height}";
    }

    public static class Screen
    {
        static readonly Resolution Desktop = new Resolution { width = 2560, height = 1440 };

        static Screen() { Engine.ResetHooks += Reset; Reset(); }

        static void Reset()
        {
            width = Desktop.width;
            height = Desktop.height;
            fullScreenMode = FullScreenMode.FullScreenWindow;
            _resolutions = null;
        }

        public static int width { get; private set; }
        public static int height { get; private set; }
        public static FullScreenMode fullScreenMode { get; set; }

        public static bool fullScreen
        {
            get => fullScreenMode != FullScreenMode.Windowed;
            set => fullScreenMode = value ? (fullScreen ? fullScreenMode : FullScreenMode.FullScreenWindow) : FullScreenMode.Windowed;
        }

        static Resolution[] _resolutions;

        /// <summary>The display modes the stand-in display offers, smallest first (one is not 16:9); a test may set another display's.</summary>
        public static Resolution[] resolutions { get => _resolutions ?? new[]
        {
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1280, height = 1024 },
            new Resolution { width = 1920, height = 1080 },
            new Resolution { width = 2560, height = 1440 },
        }; set => _resolutions = value; }

        /// <summary>The display's mode: the game's size in a fullscreen mode, the desktop's when windowed.</summary>
        public static Resolution currentResolution => fullScreen ? new Resolution { width = width, height = height } : Desktop;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            Screen.fullScreen = fullscreen;
        }
    }
}
