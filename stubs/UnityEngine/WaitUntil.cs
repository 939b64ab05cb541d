// Plain stand-in for the Unity engine (not the engine): only the members the launcher scripts use.
using System;
using System.Collections;

namespace UnityEngine
{
    /// <summary>
    /// Yielded from a coroutine to hold it, checking the predicate once per frame, until it
    /// returns true.
    /// </summary>
    public sealed class WaitUntil : IEnumerator
    {
        private readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return !predicate();
        }

        public void Reset()
        {
        }
    }
}
