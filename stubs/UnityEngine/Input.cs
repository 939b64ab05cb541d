// Plain stand-in for the Unity engine (not the engine): only the members the launcher scripts use.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Tab = 9
    }

    public static class Input
    {
        private static readonly object gate = new object();
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        private static HashSet<KeyCode> down = new HashSet<KeyCode>();

        /// <summary>
        /// True during the one frame in which the key was pressed.
        /// </summary>
        public static bool GetKeyDown(KeyCode key)
        {
            lock (gate)
            {
                return down.Contains(key);
            }
        }

        /// <summary>
        /// Host side: presses the key so GetKeyDown returns true for the whole next frame. May be
        /// called from any thread.
        /// </summary>
        public static void PressKey(KeyCode key)
        {
            lock (gate)
            {
                pressed.Add(key);
            }
        }

        internal static void NextFrame()
        {
            lock (gate)
            {
                down = new HashSet<KeyCode>(pressed);
                pressed.Clear();
            }
        }
    }
}
