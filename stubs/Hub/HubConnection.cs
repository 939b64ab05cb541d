// Stand-in for the VR Hub server: one client connection, the user it authorized as and its
// counters. A plain stand-in, nothing more.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using PrileNia.VRHub.Client.EventModel;

namespace StandIn.Hub
{
    public sealed class HubUser
    {
        public HubUser(string id, string name, string email)
        {
            Id = id;
            Name = name;
            Email = email;
        }

        public string Id { get; }
        public string Name { get; }
        public string Email { get; }
    }

    /// <summary>Counted by the hub: "in" is what the client sent, "out" what the hub sent it.</summary>
    public sealed class HubMetric
    {
        internal long eventsIn;
        internal long eventsOut;
        internal long bytesIn;
        internal long bytesOut;
        internal long clientClock = -1;

        public long EventsIn => Interlocked.Read(ref eventsIn);
        public long EventsOut => Interlocked.Read(ref eventsOut);

        /// <summary>Bytes of the WebSocket messages (the encoded events).</summary>
        public long BytesIn => Interlocked.Read(ref bytesIn);
        public long BytesOut => Interlocked.Read(ref bytesOut);

        /// <summary>The clientClock of the first ping, null before it.</summary>
        public long? ClientClock => Interlocked.Read(ref clientClock) < 0 ? null : clientClock;
    }

    public sealed class HubConnection
    {
        private readonly object writeLock = new object();
        private readonly Action close;

        /// <summary>The worlds this connection sent events to; it gets the events of these worlds.</summary>
        internal readonly HashSet<long> Worlds = new HashSet<long>();

        internal Stream Payload;

        internal HubConnection(string serviceName, string instanceName, string instanceType, HubUser user, Action close)
        {
            ServiceName = serviceName;
            InstanceName = instanceName;
            InstanceType = instanceType;
            User = user;
            this.close = close;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public HubUser User { get; internal set; }
        public string ServiceName { get; }
        public string InstanceName { get; }
        public string InstanceType { get; }
        public HubMetric Metric { get; } = new HubMetric();

        internal void Send(Event evt)
        {
            MemoryStream encoded = new MemoryStream();
            EventEncoding.Write(encoded, evt);
            try
            {
                lock (writeLock)
                {
                    Payload.Write(encoded.GetBuffer(), 0, (int)encoded.Length);
                    Payload.Flush();
                }
                Interlocked.Increment(ref Metric.eventsOut);
                Interlocked.Add(ref Metric.bytesOut, encoded.Length);
            }
            catch (Exception)
            {
                Close();
            }
        }

        internal void Close()
        {
            try
            {
                close();
            }
            catch (Exception)
            {
            }
        }
    }
}
