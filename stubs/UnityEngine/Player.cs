// Plain stand-in for the Unity engine (not the engine): the host-side entry that runs frames.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Host side of the player loop. <see cref="Run"/> calls Awake on every behaviour, then Start,
    /// then each frame Update, the coroutines and LateUpdate, at about 60 frames per second, until
    /// <see cref="Application.Quit"/> or <see cref="Stop"/> is called. Everything runs on the
    /// calling thread; exceptions from scripts are logged through <see cref="Debug"/> as in the engine.
    /// </summary>
    public static class Player
    {
        private const double FrameSeconds = 1.0 / 60.0;

        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static volatile bool stopRequested;

        internal static int FrameCount { get; private set; }

        /// <summary>
        /// Host side: how many coroutines have not finished yet; 0 once every routine has ended.
        /// </summary>
        public static int RunningCoroutines
        {
            get
            {
                coroutines.RemoveAll(c => c.IsDone);
                return coroutines.Count;
            }
        }

        internal static double Now
        {
            get { return clock.Elapsed.TotalSeconds; }
        }

        public static void Run(params MonoBehaviour[] behaviours)
        {
            stopRequested = false;
            coroutines.Clear();
            Invoke(behaviours, "Awake");
            Invoke(behaviours, "Start");

            double frameStart = Now - FrameSeconds;
            while (!stopRequested)
            {
                double now = Now;
                Time.deltaTime = (float)(now - frameStart);
                frameStart = now;
                FrameCount++;
                Input.NextFrame();

                Invoke(behaviours, "Update");
                foreach (Coroutine coroutine in coroutines.ToArray())
                {
                    coroutine.Step();
                }
                coroutines.RemoveAll(c => c.IsDone);
                Invoke(behaviours, "LateUpdate");

                double rest = frameStart + FrameSeconds - Now;
                if (rest > 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(rest));
                }
            }
        }

        /// <summary>
        /// Ends <see cref="Run"/> after the current frame. May be called from any thread.
        /// </summary>
        public static void Stop()
        {
            stopRequested = true;
        }

        internal static void AddCoroutine(Coroutine coroutine)
        {
            coroutines.Add(coroutine);
        }

        private static void Invoke(MonoBehaviour[] behaviours, string name)
        {
            foreach (MonoBehaviour behaviour in behaviours)
            {
                // Like the engine, finds the message method whatever its access, also on base classes.
                for (Type type = behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    MethodInfo method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (method != null)
                    {
                        try
                        {
                            method.Invoke(behaviour, null);
                        }
                        catch (TargetInvocationException e)
                        {
                            Debug.LogException(e.InnerException);
                        }
                        break;
                    }
                }
            }
        }
    }
}
