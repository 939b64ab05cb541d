/*
 * Runs the XR service calls the way an application would, against a back end started in-process
 * for each test. The first test covers the control plane in order: discovery and listings, secret
 * exchange for an encrypted scheme, a live connection's details and metrics, and deletions with
 * their 404 follow-ups. The other tests connect three signed-in users over ws+aes, over wss or
 * through the HTTPS gateway, then run Exchange. Exchange checks event delivery by world id and
 * that disconnects reach the hub. Calls.Result and Calls.Error take the ok and fail callbacks and
 * return the result or the error.
 */
using System;
using System.Linq;
using PrileNia.BlueCloud.Client.Model;
using PrileNia.BlueCloud.Client.Model.ExtendedReality;
using PrileNia.BlueCloud.Client.Service;
using PrileNia.VRHub.Client.EventModel;
using PrileNia.VRHub.Client.NetworkConfiguration;
using StandIn.BackEnd;
using Xunit;

namespace PrileNia.VRHub.Client.Tests
{
    /// <summary>
    /// The XR control plane (002) and joining a hub instance, against the back end and hub
    /// stand-ins, as a caller runs them.
    /// </summary>
    public class XrJobTests
    {
        [Fact]
        public void ControlPlane()
        {
            using (BackEnd backEnd = BackEnd.Start(0))
            {
                ServiceContext context = Calls.SignedIn(backEnd, "anna");

                DiscoverServiceResult discovered = Calls.Discover(context, "lobby");
                Assert.Equal("world", discovered.Name);
                // Each scheme has its own hub port: ws+aes uses AesPort and wss uses TlsPort.
                Assert.Equal("ws+aes://127.0.0.1:" + backEnd.Hub.AesPort, discovered.FindEndpointByScheme("ws+aes").Location);
                Assert.Equal("wss://127.0.0.1:" + backEnd.Hub.TlsPort, discovered.FindEndpointByScheme("wss").Location);
                // An unknown instance name is reported as an error with status 404.
                Assert.Equal(404, Calls.Error<DiscoverServiceResult>((ok, fail) => Calls.Xr.DiscoverService(context,
                    DiscoverServiceParameters.NewDiscoverServiceParameters().WithInstanceName("attic").WithInstanceType("default").Build(), ok, fail)).Status);

                GetServiceResult service = Calls.Result<GetServiceResult>((ok, fail) => Calls.Xr.GetService(context,
                    GetServiceParameters.NewGetServiceParameters().WithServiceName("world").Build(), ok, fail));
                // The service lists both instances in this order. The test ends by deleting the
                // second one.
                Assert.Equal(new[] { "lobby", "workshop" }, service.Instances.Select(i => i.Name));
                Assert.Equal(16, service.Instances[0].MaxNumberOfConnections);
                Assert.Equal(new[] { "world" }, Calls.Result<SearchServicesResult>((ok, fail) => Calls.Xr.SearchServices(context,
                    SearchServicesParameters.NewSearchServicesParameters().Build(), ok, fail)).Content.Select(s => s.Name));

                // A secret is exchanged for an aes scheme only; wss gets the fixed id without a request.
                ClientInstanceParameters.Builder aes = discovered.GetClientInstanceParameters("ws+aes");
                // The exchange writes into the builder. Afterwards the built parameters carry the
                // returned id as secretId and a base64 aesReadKey that decodes to 32 bytes.
                Guid secretId = Calls.Result<ExchangeSecretResult>((ok, fail) => Calls.Xr.GenerateAndExchangeSecret(context, aes,
                    ExchangeSecretParameters.NewExchangeSecretParameters().Build(), ok, fail)).Id;
                Assert.Equal(secretId.ToString(), aes.Build().Parameters["secretId"]);
                Assert.Equal(32, Convert.FromBase64String(aes.Build().Parameters["aesReadKey"]).Length);
                // For wss the call still succeeds, but it returns a fixed id instead of one from
                // an exchange.
                Assert.Equal(Guid.Parse("76a4ae35-1d9c-4c14-965a-5356c10ea118"), Calls.Result<ExchangeSecretResult>((ok, fail) => Calls.Xr.GenerateAndExchangeSecret(context,
                    discovered.GetClientInstanceParameters("wss"), ExchangeSecretParameters.NewExchangeSecretParameters().Build(), ok, fail)).Id);

                // A live client: its connection and the hub's counts of it.
                using (Member member = Calls.Connect(context, "lobby", tune: b => b.WithPingIntervalInSec(0.2)))
                {
                    // The short ping interval set on connect lets ping and pong traffic, which the
                    // metric checks rely on, happen within the wait.
                    Assert.True(Calls.WaitFor(() => member.Instance.ClientMetric.Valid));
                    GetInstanceResult instance = Calls.Result<GetInstanceResult>((ok, fail) => Calls.Xr.GetInstance(context,
                        GetInstanceParameters.NewGetInstanceParameters().WithServiceName("world").WithInstanceName("lobby").WithInstanceType("default").Build(), ok, fail));
                    Assert.Equal("Meeting place", instance.Config["description"]);
                    // Only one member is connected, so exactly one connection must appear;
                    // Assert.Single also returns it.
                    Connection connection = Assert.Single(instance.Connections);
                    Assert.Equal("anna", connection.User.Name);
                    // Listing connections for the whole service must give the same id as the
                    // instance view.
                    Assert.Equal(connection.Id, Assert.Single(Calls.Result<GetConnectionsResult>((ok, fail) => Calls.Xr.GetConnections(context,
                        GetConnectionsParameters.NewGetConnectionsParameters().WithServiceName("world").Build(), ok, fail)).Connections).Id);

                    ConnectionMetric metric = Assert.Single(Calls.Result<GetConnectionsMetricsResult>((ok, fail) => Calls.Xr.GetConnectionsMetrics(context,
                        GetConnectionsMetricsParameters.NewGetConnectionsMetricsParameters().WithServiceName("world").Build(), ok, fail)).Connections).Metric;
                    Assert.NotNull(metric.ClientClock);
                    // The counts are lower bounds because pings keep running while the metrics are
                    // read.
                    Assert.True(metric.TotalOutgoingEvents >= 2, "authorize and a ping sent");
                    Assert.True(metric.TotalIncomingEvents >= 1, "a pong received");
                    Assert.True(metric.TotalBytesRead > 0 && metric.TotalBytesWritten > 0);

                    // Deleting the connection ends it on the client's side too.
                    Calls.Result<DefaultResult>((ok, fail) => Calls.Xr.DeleteConnection(context, DeleteConnectionParameters.NewDeleteConnectionParameters()
                        .WithServiceName("world").WithInstanceName("lobby").WithInstanceType("default").WithConnectionId(connection.Id).Build(), ok, fail));
                    // The client learns of the deletion asynchronously, so its state is polled.
                    Assert.True(Calls.WaitFor(() => !member.Instance.Connected));
                    // Deleting the same connection id again gives 404, not a quiet success.
                    Assert.Equal(404, Calls.Error<DefaultResult>((ok, fail) => Calls.Xr.DeleteConnection(context, DeleteConnectionParameters.NewDeleteConnectionParameters()
                        .WithServiceName("world").WithInstanceName("lobby").WithInstanceType("default").WithConnectionId(connection.Id).Build(), ok, fail)).Status);
                }

                // Deleting the second instance must make a later GetInstance for it return 404.
                Calls.Result<DefaultResult>((ok, fail) => Calls.Xr.DeleteInstance(context, DeleteInstanceParameters.NewDeleteInstanceParameters()
                    .WithServiceName("world").WithInstanceName("workshop").WithInstanceType("default").Build(), ok, fail));
                Assert.Equal(404, Calls.Error<GetInstanceResult>((ok, fail) => Calls.Xr.GetInstance(context,
                    GetInstanceParameters.NewGetInstanceParameters().WithServiceName("world").WithInstanceName("workshop").WithInstanceType("default").Build(), ok, fail)).Status);
            }
        }

        [Theory]
        [InlineData("ws+aes")]
        [InlineData("wss")]
        public void ConnectAndExchangeEvents(string scheme)
        {
            // The static NetworkConfigurationManager settings changed below are set inside this
            // using block.
            using (new NetworkSettings())
            using (BackEnd backEnd = BackEnd.Start(0))
            {
                // A static switch that affects every connection made later in the process,
                // including the wss case.
                NetworkConfigurationManager.SkipCertificateValidation = true;
                Exchange(backEnd, Calls.SignedIn(backEnd, "anna"), Calls.SignedIn(backEnd, "ben"), Calls.SignedIn(backEnd, "carl"), scheme);
            }
        }

        [Fact]
        public void ConnectThroughTheGateway()
        {
            using (new NetworkSettings())
            using (BackEnd backEnd = BackEnd.Start(0))
            {
                NetworkConfigurationManager.SkipCertificateValidation = true;
                // WSS as the default scheme with BypassOnGateway false routes connections through
                // the back end's HTTPS gateway, as the URL check below shows.
                NetworkConfigurationManager.Client = NetworkClient.NewNetworkClient().WithDefaultScheme(NetworkClientScheme.WSS).Build();
                NetworkConfigurationManager.BypassOnGateway = false;
                ServiceContext anna = Calls.SignedIn(backEnd, "anna", baseUrl: backEnd.HttpsBaseUrl);

                // The connection URL is the gateway's connect path on the HTTPS port, with the
                // service and instance as query parameters, not a hub port.
                Assert.StartsWith("wss://127.0.0.1:" + backEnd.HttpsPort + "/v1/xr/service/world/connect?servicename=world&instancename=lobby",
                    Calls.Create(anna, "lobby").Configuration.ConnectionUrl);
                // Passing a null scheme leaves the choice to the NetworkClient default set above.
                Exchange(backEnd, anna, Calls.SignedIn(backEnd, "ben", baseUrl: backEnd.HttpsBaseUrl), Calls.SignedIn(backEnd, "carl", baseUrl: backEnd.HttpsBaseUrl), null);
            }
        }

        /// <summary>
        /// anna and ben in world 1 exchange events with data; carl, in world 2, gets only what
        /// is sent to world 2; each disconnects.
        /// </summary>
        private static void Exchange(BackEnd backEnd, ServiceContext annaContext, ServiceContext benContext, ServiceContext carlContext, string scheme)
        {
            // 20000 bytes, each the low byte of i*7, the same pattern as the rudp test.
            byte[] pose = Enumerable.Range(0, 20000).Select(i => (byte)(i * 7)).ToArray();
            using (Member anna = Calls.Connect(annaContext, "lobby", scheme))
            using (Member ben = Calls.Connect(benContext, "lobby", scheme))
            using (Member carl = Calls.Connect(carlContext, "lobby", scheme))
            {
                anna.Join(1);
                ben.Join(1);
                // The third member joins another world, so only world 2 events should reach it.
                carl.Join(2);
                Assert.Equal(new[] { "anna", "ben", "carl" }, backEnd.Hub.Connections.Select(c => c.User?.Name).OrderBy(n => n));

                anna.Bus.Publish(Event.NewEvent().withActivity("avatar::pose").withWorldId(1).withEntityId(5).withData(pose).Build());
                Event received = ben.Next(evt => evt.Activity == "avatar::pose");
                Assert.Equal(5L, received.EntityId);
                // Only the first DataLength bytes of Data are payload.
                Assert.Equal(pose, received.Data.Value.Take(received.DataLength));
                ben.Bus.Publish(Event.NewEvent().withActivity("avatar::wave").withWorldId(1).withTextData("hi anna").Build());
                Event wave = anna.Next(evt => evt.Activity == "avatar::wave");
                // Text data travels as UTF-8 bytes in the same Data buffer.
                Assert.Equal("hi anna", System.Text.Encoding.UTF8.GetString(wave.Data.Value, 0, wave.DataLength));

                // The hub relays anna's events in order, so carl sees the world 2 one first.
                anna.Bus.Publish(Event.NewEvent().withActivity("avatar::marker").withWorldId(2).Build());
                // Matching any avatar:: activity makes a leak visible: a world 1 pose or wave
                // delivered to world 2 would come back here instead of the marker.
                Assert.Equal("avatar::marker", carl.Next(evt => evt.Activity.StartsWith("avatar::")).Activity);

                Calls.Xr.DisconnectFromInstance(annaContext, anna.Instance);
                // Disconnect takes effect on the client at once. The hub count is then polled as
                // it drops from three to two.
                Assert.False(anna.Instance.Connected);
                Assert.True(Calls.WaitFor(() => backEnd.Hub.Connections.Count == 2));
            }
            // Disposing the remaining two members must leave the hub with no connections.
            Assert.True(Calls.WaitFor(() => backEnd.Hub.Connections.Count == 0));
        }
    }
}
