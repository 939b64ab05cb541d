// Stand-in for the BlueCloud back end: the gateway to the hub. With BypassOnGateway off the client
// opens wss to the back end's HTTPS port at /v1/xr/service/{serviceName}/connect?servicename=
// &instancename=&instancetype=; the WebSocket upgrade is accepted here and the hub serves the
// connection over a stream of the WebSocket messages' bytes, on a thread of its own.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;

namespace StandIn.BackEnd
{
    using Hub = StandIn.Hub.Hub;

    internal static class Gateway
    {
        public static void Map(WebApplication app, Hub hub)
        {
            // No keep-alive pings: the client takes any frame but a close for data.
            app.UseWebSockets(new WebSocketOptions { KeepAliveInterval = TimeSpan.Zero });

            app.MapGet("/v1/xr/service/{serviceName}/connect", async context =>
            {
                if (!context.WebSockets.IsWebSocketRequest)
                {
                    throw new Failure(400, "Expected a WebSocket upgrade");
                }
                string requestTarget = context.Features.Get<IHttpRequestFeature>().RawTarget;
                string authorization = context.Request.Headers.Authorization;
                using (WebSocket socket = await context.WebSockets.AcceptWebSocketAsync())
                using (MessageStream stream = new MessageStream(socket))
                {
                    await Task.Factory.StartNew(() => hub.Serve(stream, requestTarget, authorization), TaskCreationOptions.LongRunning);
                }
            });
        }

        /// <summary>
        /// The payload of a WebSocket as a stream: reads give the bytes of the received messages in
        /// order and 0 once the socket is closed (by a close message or by the connection ending);
        /// each write is sent as one binary message. Disposing sends a close message, gives a
        /// pending read up to a second to see the client's answer, then aborts the socket, which
        /// ends the read in any case.
        /// </summary>
        private sealed class MessageStream : Stream
        {
            private readonly WebSocket socket;

            private readonly object sending = new object();

            private volatile bool reading;

            public MessageStream(WebSocket socket)
            {
                this.socket = socket;
            }

            public override bool CanRead => true;

            public override bool CanWrite => true;

            public override bool CanSeek => false;

            public override long Length => throw new NotSupportedException();

            public override long Position
            {
                get => throw new NotSupportedException();
                set => throw new NotSupportedException();
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                while (count > 0)
                {
                    WebSocketReceiveResult result;
                    try
                    {
                        reading = true;
                        result = socket.ReceiveAsync(new ArraySegment<byte>(buffer, offset, count), CancellationToken.None).GetAwaiter().GetResult();
                    }
                    catch (Exception exception) when (exception is WebSocketException || exception is OperationCanceledException || exception is ObjectDisposedException)
                    {
                        return 0;
                    }
                    finally
                    {
                        reading = false;
                    }
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        return 0;
                    }
                    if (result.Count > 0)
                    {
                        return result.Count;
                    }
                }
                return 0;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                lock (sending)
                {
                    socket.SendAsync(new ArraySegment<byte>(buffer, offset, count), WebSocketMessageType.Binary, true, CancellationToken.None).GetAwaiter().GetResult();
                }
            }

            public override void Flush()
            {
            }

            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

            public override void SetLength(long value) => throw new NotSupportedException();

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    lock (sending)
                    {
                        try
                        {
                            if (socket.State == WebSocketState.Open || socket.State == WebSocketState.CloseReceived)
                            {
                                socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).Wait(TimeSpan.FromSeconds(1));
                                SpinWait.SpinUntil(() => !reading, TimeSpan.FromSeconds(1));
                            }
                        }
                        catch (Exception exception) when (exception is AggregateException || exception is WebSocketException || exception is ObjectDisposedException)
                        {
                        }
                        socket.Abort();
                    }
                }
                base.Dispose(disposing);
            }
        }
    }
}
