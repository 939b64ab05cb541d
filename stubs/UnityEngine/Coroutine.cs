// Plain stand-in for the Unity engine (not the engine): only the members the launcher scripts use.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A running routine. Yielding null (or any other value) resumes next frame, a WaitForSeconds
    /// after that many real seconds, a nested IEnumerator (such as WaitUntil) runs it in place, and
    /// a Coroutine waits until that one has finished.
    /// </summary>
    public sealed class Coroutine
    {
        private readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
        private int resumeFrame;
        private double resumeTime;
        private Coroutine waitFor;

        internal Coroutine(IEnumerator routine)
        {
            routines.Push(routine);
        }

        internal bool IsDone
        {
            get { return routines.Count == 0; }
        }

        internal void Step()
        {
            if (Player.FrameCount < resumeFrame || Player.Now < resumeTime || (waitFor != null && !waitFor.IsDone))
            {
                return;
            }
            waitFor = null;

            try
            {
                while (routines.Count > 0)
                {
                    IEnumerator top = routines.Peek();
                    if (!top.MoveNext())
                    {
                        routines.Pop();
                        continue;
                    }

                    object current = top.Current;
                    if (current is IEnumerator nested)
                    {
                        routines.Push(nested);
                        continue;
                    }

                    resumeFrame = Player.FrameCount + 1;
                    if (current is WaitForSeconds wait)
                    {
                        resumeTime = Player.Now + wait.seconds;
                    }
                    else if (current is Coroutine other)
                    {
                        waitFor = other;
                    }
                    return;
                }
            }
            catch (Exception e)
            {
                // As in the engine, a throwing routine is logged and stopped.
                routines.Clear();
                Debug.LogException(e);
            }
        }
    }
}
