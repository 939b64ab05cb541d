// Plain stand-in for the Unity engine (not the engine): only the members the launcher scripts use.
using System.Collections;

namespace UnityEngine
{
    /// <summary>
    /// Base class of scripts. Awake, Start, Update and LateUpdate are found by name and called by
    /// <see cref="Player"/>; coroutines are stepped once per frame after Update.
    /// </summary>
    public class MonoBehaviour
    {
        /// <summary>
        /// Runs the routine at once up to its first yield, then once per frame from the player loop.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            Player.AddCoroutine(coroutine);
            coroutine.Step();
            return coroutine;
        }
    }
}
