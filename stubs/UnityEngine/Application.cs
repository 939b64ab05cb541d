// Plain stand-in for the Unity engine (not the engine): only the members the launcher scripts use.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>
        /// Set by the host before running frames.
        /// </summary>
        public static string version { get; set; } = "0.1";

        public static bool isEditor
        {
            get { return false; }
        }

        /// <summary>
        /// A folder under the system temp folder, created on first use.
        /// </summary>
        public static string persistentDataPath
        {
            get { return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "UnityEngineStandIn")).FullName; }
        }

        /// <summary>
        /// Host side: receives each URL passed to OpenURL; no browser is opened.
        /// </summary>
        public static event Action<string> URLOpened;

        public static void OpenURL(string url)
        {
            URLOpened?.Invoke(url);
        }

        /// <summary>
        /// Stops the player loop after the current frame.
        /// </summary>
        public static void Quit()
        {
            Player.Stop();
        }
    }
}
