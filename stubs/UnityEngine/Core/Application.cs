// Stand-in for UnityEngine.Application (Unity engine core): persistent data folder set by the host or a test, Quit ends the loop, OpenURL is recorded.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        static string _persistentDataPath;

        /// <summary>The folder for saved data; the host or a test sets it (SetPersistentDataPath).</summary>
        public static string persistentDataPath
        {
            get
            {
                if (_persistentDataPath == null)
                    SetPersistentDataPath(Path.Combine(Path.GetTempPath(), "game-data"));
                return _persistentDataPath;
            }
        }

        public static void SetPersistentDataPath(string path)
        {
            Directory.CreateDirectory(path);
            _persistentDataPath = path;
            PlayerPrefs.Unload();
        }

        public static bool isPlaying => true;
        public static bool isEditor => false;

        /// <summary>Every address OpenURL was asked to open, newest last.</summary>
        public static readonly System.Collections.Generic.List<string> OpenedURLs = new System.Collections.Generic.List<string>();

        public static void Quit()
        {
            Debug.Log("[Application] Quit");
            PlayerPrefs.Save();
            Engine.QuitRequested = true;
        }

        public static void OpenURL(string url)
        {
            Debug.Log("[Application] OpenURL " + url);
            OpenedURLs.Add(url);
        }

        /// <summary>Sends OnApplicationFocus to every MonoBehaviour (the window gained or lost focus).</summary>
        public static void SetFocus(bool focused)
        {
            foreach (MonoBehaviour mb in Engine.Behaviours<MonoBehaviour>()) Engine.Call(mb, "OnApplicationFocus", focused);
        }
    }
}
