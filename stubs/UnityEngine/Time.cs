// Plain stand-in for the Unity engine (not the engine): only the members the launcher scripts use.
namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Real seconds between the start of the previous frame and this one (1/60 on the first).
        /// </summary>
        public static float deltaTime { get; internal set; }
    }
}
