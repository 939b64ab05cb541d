using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PrileNia.VRHub.Client;
using StandIn.BackEnd;
using Xunit;

namespace PrileNia.VRHub.Audio.Tests
{
    /// <summary>
    /// A world of its own on the hub of one back end stand-in shared by the tests: Join signs a
    /// new user in and connects a client that has entered the world; Dispose disconnects them.
    /// </summary>
    public sealed class World : IDisposable
    {
        public static readonly string Voice = Path.Combine(AppContext.BaseDirectory, "voice.wav");

        private static readonly Lazy<BackEnd> backEnd = new Lazy<BackEnd>(() => BackEnd.Start(0));
        private static long lastId;

        private readonly List<VRHubClientInstance> clients = new List<VRHubClientInstance>();

        public long Id { get; } = Interlocked.Increment(ref lastId);

        public VRHubClientInstance Join()
        {
            string username = "u" + Guid.NewGuid().ToString("N").Substring(0, 12);
            VRHubClientInstance client = Program.Connect(backEnd.Value, username, Id);
            clients.Add(client);
            return client;
        }

        /// <summary>
        /// Runs the frame every 10 ms until the condition holds (true) or the seconds have passed
        /// (false).
        /// </summary>
        public static bool Run(double seconds, Action frame, Func<bool> condition = null)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < seconds)
            {
                frame();
                if (condition != null && condition())
                {
                    return true;
                }
                Thread.Sleep(10);
            }
            return false;
        }

        public void Dispose()
        {
            foreach (VRHubClientInstance client in clients)
            {
                client.Disconnect();
            }
        }
    }
}
