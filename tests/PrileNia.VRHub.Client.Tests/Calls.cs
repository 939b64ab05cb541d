using System;
using System.Diagnostics;
using System.Threading;
using PrileNia.BlueCloud.Client.Model;
using PrileNia.BlueCloud.Client.Model.ExtendedReality;
using PrileNia.BlueCloud.Client.Service;
using PrileNia.BlueCloud.Client.Service.ExtendedRealityService.V1;
using PrileNia.VRHub.Client.EventModel;
using PrileNia.VRHub.Client.EventProcessing;
using PrileNia.VRHub.Client.NetworkConfiguration;
using PrileNia.VRHub.Client.Utilities.Concurrent;
using StandIn.BackEnd;
using Xunit;
using NetworkConfig = PrileNia.VRHub.Client.NetworkConfiguration.NetworkConfiguration;

namespace PrileNia.VRHub.Client.Tests
{
    /// <summary>
    /// The BlueCloud client tests' service calls, and the steps of joining a hub instance
    /// through 002.
    /// </summary>
    internal class Calls : PrileNia.BlueCloud.Client.Tests.Calls
    {
        public static readonly ExtendedRealityService Xr = ServiceFactory.CreateService<ExtendedRealityService>();

        public static DiscoverServiceResult Discover(ServiceContext context, string instanceName)
        {
            return Result<DiscoverServiceResult>((ok, fail) => Xr.DiscoverService(context, DiscoverServiceParameters.NewDiscoverServiceParameters()
                .WithInstanceName(instanceName).WithInstanceType("default").Build(), ok, fail));
        }

        /// <summary>
        /// Discovers the instance, exchanges a secret (skipped locally for wss) and creates the
        /// client, for the scheme given or else the configured one; <paramref name="tune"/>
        /// changes the configuration 002 made (ping and watchdog times).
        /// </summary>
        public static VRHubClientInstance Create(ServiceContext context, string instanceName, string scheme = null,
            Action<VRHubClientInstanceConfiguration.Builder> tune = null)
        {
            DiscoverServiceResult discovered = Discover(context, instanceName);
            ClientInstanceParameters.Builder parameters = scheme == null ? discovered.GetClientInstanceParameters() : discovered.GetClientInstanceParameters(scheme);
            Result<ExchangeSecretResult>((ok, fail) => Xr.GenerateAndExchangeSecret(context, parameters, ExchangeSecretParameters.NewExchangeSecretParameters().Build(), ok, fail));
            VRHubClientInstance instance = null;
            Xr.CreateClientInstance(context, parameters, (sender, created) => instance = created);
            if (tune != null)
            {
                VRHubClientInstanceConfiguration made = instance.Configuration;
                VRHubClientInstanceConfiguration.Builder builder = VRHubClientInstanceConfiguration.NewVRHubInstanceConfiguration()
                    .WithName(made.Name).WithConnectionUrl(made.ConnectionUrl).WithConnectionParameters(made.ConnectionParameters);
                tune(builder);
                instance.Configuration = builder.Build();
            }
            return instance;
        }

        /// <summary><see cref="Create"/>, then ConnectToInstance (connect and authorize).</summary>
        public static Member Connect(ServiceContext context, string instanceName, string scheme = null,
            Action<VRHubClientInstanceConfiguration.Builder> tune = null)
        {
            VRHubClientInstance instance = Create(context, instanceName, scheme, tune);
            Xr.ConnectToInstance(context, instance);
            return new Member(context, instance);
        }

        public static bool WaitFor(Func<bool> condition, double seconds = 5)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (!condition() && stopwatch.Elapsed.TotalSeconds < seconds)
            {
                Thread.Sleep(20);
            }
            return condition();
        }
    }

    /// <summary>
    /// A connected client instance and every event it receives but pongs, in order.
    /// </summary>
    internal sealed class Member : IDisposable
    {
        public readonly ServiceContext Context;

        public readonly VRHubClientInstance Instance;

        public readonly BlockingQueue<Event> Received = new BlockingQueue<Event>();

        public Member(ServiceContext context, VRHubClientInstance instance)
        {
            Context = context;
            Instance = instance;
            instance.EventBus.Subscribe(evt => evt.Activity != "pong", (sender, evt) => Received.Enqueue(evt));
        }

        public EventBus Bus
        {
            get { return Instance.EventBus; }
        }

        /// <summary>The next received event the match accepts (skipping others), or null after the timeout.</summary>
        public Event Next(Func<Event, bool> match, double seconds = 5)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            for (double left = seconds; left > 0; left = seconds - stopwatch.Elapsed.TotalSeconds)
            {
                Event evt = Received.Dequeue(left);
                if (evt != null && match(evt))
                {
                    return evt;
                }
            }
            return null;
        }

        /// <summary>
        /// Sends a request in the world that the hub answers to this client alone, and waits for
        /// the answer: the hub then counts this client in the world.
        /// </summary>
        public void Join(long worldId)
        {
            Event answer = Bus.RequestReply(Event.NewEvent().withActivity("join::lock::get").withWorldId(worldId).withEntityId(0)
                .withCorrelationIdAutoGuid().Build(), 5);
            Assert.NotNull(answer);
            Assert.Equal("join::lock::deleted", answer.Activity);
        }

        public void Dispose()
        {
            Calls.Xr.DisconnectFromInstance(Context, Instance);
        }
    }

    /// <summary>
    /// Keeps the process-wide network settings and puts them back on Dispose.
    /// </summary>
    internal sealed class NetworkSettings : IDisposable
    {
        private readonly NetworkConfig saved = NetworkConfig.NewNetworkConfiguration()
            .WithSkipCertificateValidation(NetworkConfigurationManager.SkipCertificateValidation)
            .WithSecurityProtocol(NetworkConfigurationManager.SecurityProtocol)
            .WithServiceConnectionLimit(NetworkConfigurationManager.ServiceConnectionLimit)
            .WithBypassOnGateway(NetworkConfigurationManager.BypassOnGateway)
            .WithProxy(NetworkConfigurationManager.Proxy)
            .WithClient(NetworkConfigurationManager.Client)
            .WithBandwidthControl(NetworkConfigurationManager.BandwidthControl)
            .Build();

        public void Dispose()
        {
            NetworkConfigurationManager.NetworkConfiguration = saved;
        }
    }
}
