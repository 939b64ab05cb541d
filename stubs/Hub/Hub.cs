// Stand-in for the VR Hub server (the XR service instance) that part 005's client talks to, on
// loopback: ws+aes (TCP, AES frames, HTTP upgrade, WebSocket frames), wss (TLS with a
// self-signed certificate, HTTP upgrade, WebSocket frames) and rudp+ws+aes (reliable UDP, then as
// ws+aes; RudpListener.cs), events in 005's EventEncoding. It
// answers authorize, ping, <entity>::lock|audio|audioInfo::get|getOrCreate|delete and
// history::get from the state it keeps and relays every other event to the other connections of
// the same world. A plain stand-in, nothing more.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using PrileNia.VRHub.Client.EventModel;
using PrileNia.VRHub.Client.Utilities;

namespace StandIn.Hub
{
    public sealed class Hub : IDisposable
    {
        private const string WebSocketGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

        /// <summary>Attributes of a request that are not kept in the state it creates.</summary>
        private static readonly string[] RequestOnly = { "activity", "correlationId", "id", "timestamp", "dataLength" };

        private readonly object gate = new object();
        private readonly List<HubConnection> connections = new List<HubConnection>();

        /// <summary>(world, "entity::lock|audio|audioInfo") -> the state's attributes.</summary>
        private readonly Dictionary<(long, string), Dictionary<string, string>> states = new Dictionary<(long, string), Dictionary<string, string>>();

        /// <summary>The events relayed, per world, oldest first.</summary>
        private readonly Dictionary<long, List<Event>> history = new Dictionary<long, List<Event>>();

        private long lastEntityId;
        private TcpListener aesListener;
        private TcpListener tlsListener;
        private RudpListener rudpListener;

        private Hub()
        {
        }

        /// <summary>ws+aes: TCP, AES frames, HTTP upgrade, WebSocket frames.</summary>
        public int AesPort { get; private set; }

        /// <summary>wss: TLS with Certificate, HTTP upgrade, WebSocket frames.</summary>
        public int TlsPort { get; private set; }

        /// <summary>rudp+ws+aes: reliable UDP, AES frames, HTTP upgrade, WebSocket frames.</summary>
        public int RudpPort { get; private set; }

        public X509Certificate2 Certificate { get; private set; }

        /// <summary>Secret id -> readKey, readNonce, writeKey, writeNonce (base64), for ws+aes.</summary>
        public Func<Guid, IDictionary<string, string>> Secrets { get; set; }

        /// <summary>
        /// "Bearer &lt;jwt&gt;" -> the user, or null to refuse. Checked for the Authorization header
        /// of the upgrade (when sent) and for the authorize event; set by the back end.
        /// </summary>
        public Func<string, HubUser> Authorize { get; set; }

        /// <summary>When true the hub sends no events at all (replies and relays).</summary>
        public bool Silent { get; set; }

        public IReadOnlyList<HubConnection> Connections
        {
            get
            {
                lock (gate)
                {
                    return connections.ToList();
                }
            }
        }

        /// <summary>Listens on 127.0.0.1 (port 0 = any free port); returns once listening.</summary>
        public static Hub Start(int aesPort, int tlsPort, int rudpPort = 0)
        {
            Hub hub = new Hub();
            using (RSA key = RSA.Create(2048))
            {
                CertificateRequest request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
                names.AddDnsName("localhost");
                names.AddIpAddress(IPAddress.Loopback);
                request.CertificateExtensions.Add(names.Build());
                using (X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)))
                {
                    hub.Certificate = X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
                }
            }
            hub.aesListener = new TcpListener(IPAddress.Loopback, aesPort);
            hub.aesListener.Start();
            hub.AesPort = ((IPEndPoint)hub.aesListener.LocalEndpoint).Port;
            hub.tlsListener = new TcpListener(IPAddress.Loopback, tlsPort);
            hub.tlsListener.Start();
            hub.TlsPort = ((IPEndPoint)hub.tlsListener.LocalEndpoint).Port;
            hub.rudpListener = new RudpListener(rudpPort, socket => hub.Upgrade(socket.Stream, () => socket.Stream, socket.Close, true));
            hub.RudpPort = hub.rudpListener.Port;
            new Thread(() => hub.Accept(hub.aesListener, true)) { IsBackground = true }.Start();
            new Thread(() => hub.Accept(hub.tlsListener, false)) { IsBackground = true }.Start();
            return hub;
        }

        public bool Disconnect(Guid connectionId)
        {
            HubConnection connection = Connections.FirstOrDefault(c => c.Id == connectionId);
            connection?.Close();
            return connection != null;
        }

        /// <summary>
        /// Serves a connection whose WebSocket upgrade a gateway already did: reads the events from
        /// the bytes of the client's messages and writes the hub's events to it (Write, then
        /// Flush, per event). Blocks until the connection ends; returns at once when the target
        /// is not a connect path or Authorize refuses.
        /// </summary>
        public void Serve(Stream webSocketPayload, string requestTarget, string authorization)
        {
            HubConnection connection = Open(requestTarget, authorization, webSocketPayload.Dispose, out _);
            if (connection != null)
            {
                Run(connection, webSocketPayload);
            }
        }

        public void Dispose()
        {
            aesListener.Stop();
            tlsListener.Stop();
            foreach (HubConnection connection in Connections)
            {
                connection.Close();
            }
            rudpListener.Dispose();
        }

        private void Accept(TcpListener listener, bool aes)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() => Upgrade(client, () =>
                {
                    client.NoDelay = true;
                    return client.GetStream();
                }, client.Close, aes)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// The transport (a TCP connection, or a reliable UDP socket's stream), the HTTP upgrade,
        /// then the connection's events; close ends the transport.
        /// </summary>
        private void Upgrade(IDisposable client, Func<Stream> transport, Action close, bool aes)
        {
            using (client)
            {
                try
                {
                    Stream stream = transport();
                    if (aes)
                    {
                        stream = new AesFrameStream(stream, Secrets);
                    }
                    else
                    {
                        SslStream ssl = new SslStream(stream);
                        ssl.AuthenticateAsServer(Certificate);
                        stream = ssl;
                    }

                    string[] requestLine = (StreamUtil.ReadLine(stream) ?? "").Split(' ');
                    Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (string line = StreamUtil.ReadLine(stream); !string.IsNullOrEmpty(line); line = StreamUtil.ReadLine(stream))
                    {
                        int colon = line.IndexOf(':');
                        if (colon > 0)
                        {
                            headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                        }
                    }
                    headers.TryGetValue("Authorization", out string authorization);
                    headers.TryGetValue("Sec-WebSocket-Key", out string key);

                    string status = "400 Bad Request";
                    HubConnection connection = null;
                    if (requestLine.Length == 3 && requestLine[0] == "GET" && key != null)
                    {
                        connection = Open(requestLine[1], authorization, close, out status);
                    }
                    if (connection == null)
                    {
                        WriteLines(stream, "HTTP/1.1 " + status, "Content-Length: 0", "Connection: close", "");
                        return;
                    }
                    string accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + WebSocketGuid)));
                    WriteLines(stream, "HTTP/1.1 101 Switching Protocols", "Upgrade: websocket", "Connection: Upgrade", "Sec-WebSocket-Accept: " + accept, "");
                    Run(connection, new WebSocketFrameStream(stream));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// A connection for GET /v1/xr/service/connect?servicename=&amp;instancename=&amp;instancetype=
        /// or /v1/xr/service/{service}/connect?..., or null (with the HTTP status) when refused.
        /// </summary>
        private HubConnection Open(string requestTarget, string authorization, Action close, out string status)
        {
            string[] parts = (requestTarget ?? "").Split('?', 2);
            Match path = Regex.Match(parts[0], "^/v1/xr/service/(?:([^/]+)/)?connect$");
            NameValueCollection query = HttpUtility.ParseQueryString(parts.Length > 1 ? parts[1] : "");
            HubUser user = null;
            status = "404 Not Found";
            if (!path.Success)
            {
                return null;
            }
            if (authorization != null)
            {
                user = Authorize(authorization);
                status = "401 Unauthorized";
                if (user == null)
                {
                    return null;
                }
            }
            string service = query["servicename"] ?? (path.Groups[1].Success ? Uri.UnescapeDataString(path.Groups[1].Value) : null);
            return new HubConnection(service, query["instancename"], query["instancetype"], user, close);
        }

        /// <summary>Reads and handles the connection's events until it ends.</summary>
        private void Run(HubConnection connection, Stream payload)
        {
            connection.Payload = payload;
            lock (gate)
            {
                connections.Add(connection);
            }
            try
            {
                Stream counting = new CountingStream(payload, count => Interlocked.Add(ref connection.Metric.bytesIn, count));
                for (Event evt = EventEncoding.Read(counting); evt != null; evt = EventEncoding.Read(counting))
                {
                    Interlocked.Increment(ref connection.Metric.eventsIn);
                    Handle(connection, evt);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                lock (gate)
                {
                    connections.Remove(connection);
                }
                connection.Close();
            }
        }

        private void Handle(HubConnection connection, Event evt)
        {
            string activity = evt.Activity;
            if (activity == "authorize")
            {
                evt.Attributes.Values.TryGetValue("accessToken", out string token);
                HubUser user = Authorize(token);
                if (user == null)
                {
                    connection.Close();
                }
                connection.User = user;
                return;
            }
            if (activity == "ping")
            {
                evt.Attributes.Values.TryGetValue("clientClock", out string clientClock);
                if (long.TryParse(clientClock, out long clock))
                {
                    Interlocked.CompareExchange(ref connection.Metric.clientClock, clock, -1);
                }
                Send(connection, Reply(evt, "pong", new Dictionary<string, string>
                {
                    ["clientClock"] = clientClock,
                    ["serverClock"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString()
                }));
                return;
            }

            long world = evt.HasWorldId ? evt.WorldId : 0;
            lock (gate)
            {
                connection.Worlds.Add(world);
                Match request = Regex.Match(activity, "^(.+::(lock|audio|audioInfo))::(get|getOrCreate|delete)$");
                if (request.Success)
                {
                    HandleState(connection, evt, world, request.Groups[1].Value, request.Groups[2].Value, request.Groups[3].Value);
                }
                else if (activity == "history::get")
                {
                    foreach (Event past in history.GetValueOrDefault(world, new List<Event>()))
                    {
                        Dictionary<string, string> attributes = new Dictionary<string, string>(past.Attributes.Values);
                        attributes.Remove("correlationId");
                        Event.Builder copy = Event.NewEvent().withAttributes(attributes);
                        if (evt.HasCorrelationId)
                        {
                            copy.withCorrelationId(evt.CorrelationId);
                        }
                        Send(connection, (past.HasData ? copy.withData(past.Data.Value, past.DataLength) : copy).Build());
                    }
                    Send(connection, Reply(evt, "history::done", new Dictionary<string, string>()));
                }
                else
                {
                    if (!evt.HasId)
                    {
                        evt.Attributes.Values["id"] = Guid.NewGuid().ToString();
                    }
                    if (!history.ContainsKey(world))
                    {
                        history[world] = new List<Event>();
                    }
                    history[world].Add(evt);
                    foreach (HubConnection other in connections.Where(c => c != connection && c.Worlds.Contains(world)))
                    {
                        Send(other, evt);
                    }
                }
            }
        }

        /// <summary>
        /// World-scoped state of "entity::lock", "entity::audio" (an entity with a hub-made
        /// entityId) and "entity::audioInfo". Changes (::created, ::updated, ::deleted) go to every
        /// connection of the world, answers without a change only to the asker: the current state
        /// (activity without suffix; for audio ::created, since the bare name is the audio data),
        /// or ::deleted when there is none. getOrCreate updates only audioInfo; a held lock stays
        /// with its holder.
        /// </summary>
        private void HandleState(HubConnection connection, Event evt, long world, string name, string kind, string verb)
        {
            (long, string) key = (world, name);
            states.TryGetValue(key, out Dictionary<string, string> state);
            string current = kind == "audio" ? "::created" : "";
            Dictionary<string, string> attributes = evt.Attributes.Values.Where(a => !RequestOnly.Contains(a.Key)).ToDictionary(a => a.Key, a => a.Value);

            if (verb == "get" || (verb == "getOrCreate" && state != null && (kind != "audioInfo" || Same(state, attributes))))
            {
                Send(connection, Reply(evt, name + (state == null ? "::deleted" : current), state ?? attributes));
            }
            else if (verb == "getOrCreate")
            {
                if (state == null && kind == "audio")
                {
                    attributes["entityId"] = (++lastEntityId).ToString();
                }
                if (state == null && kind == "lock" && !attributes.ContainsKey("lockId"))
                {
                    attributes["lockId"] = Guid.NewGuid().ToString();
                }
                states[key] = attributes;
                SendToWorld(world, Reply(evt, name + (state == null ? "::created" : "::updated"), attributes));
            }
            else if (state == null)
            {
                Send(connection, Reply(evt, name + "::deleted", attributes));
            }
            else
            {
                states.Remove(key);
                SendToWorld(world, Reply(evt, name + "::deleted", state));
            }
        }

        private static bool Same(Dictionary<string, string> a, Dictionary<string, string> b)
        {
            return a.Count == b.Count && a.All(entry => b.TryGetValue(entry.Key, out string value) && value == entry.Value);
        }

        /// <summary>An answer to request: the activity and attributes, with the request's worldId and correlationId.</summary>
        private static Event Reply(Event request, string activity, Dictionary<string, string> attributes)
        {
            Event.Builder reply = Event.NewEvent().withAttributes(attributes).withActivity(activity);
            if (request.HasWorldId)
            {
                reply.withWorldId(request.WorldId);
            }
            if (request.HasCorrelationId)
            {
                reply.withCorrelationId(request.CorrelationId);
            }
            return reply.Build();
        }

        private void SendToWorld(long world, Event evt)
        {
            foreach (HubConnection connection in connections.Where(c => c.Worlds.Contains(world)))
            {
                Send(connection, evt);
            }
        }

        private void Send(HubConnection connection, Event evt)
        {
            if (!Silent)
            {
                connection.Send(evt);
            }
        }

        private static void WriteLines(Stream stream, params string[] lines)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(string.Join("\r\n", lines) + "\r\n");
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }
    }
}
