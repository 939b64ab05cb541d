using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PrileNia.BlueCloud.Client.Model;
using PrileNia.BlueCloud.Client.Model.Authorization;
using PrileNia.BlueCloud.Client.Model.ExtendedReality;
using PrileNia.BlueCloud.Client.Service;
using PrileNia.BlueCloud.Client.Service.Authorization.V1;
using PrileNia.BlueCloud.Client.Service.ExtendedRealityService.V1;
using PrileNia.VRHub.Client;
using PrileNia.VRHub.Client.EventModel;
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
            ServiceContext context = ServiceFactory.CreateServiceContext(new Uri(backEnd.Value.BaseUrl));
            AuthorizationService authorization = ServiceFactory.CreateService<AuthorizationService>();
            Await<DefaultResult>((ok, fail) => authorization.SignUp(context, SignUpParameters.NewSignUpParameters()
                .WithUsername(username).WithEmail(username + "@example.com").WithPassword("Secret-123").WithFullname(username).Build(), ok, fail));
            Await<DefaultResult>((ok, fail) => authorization.VerifySignedUp(context, VerifySignedUpParameters.NewVerifySignedUpParameters()
                .WithUsernameOrEmail(username).WithOtp(backEnd.Value.LastOneTimeCode(username)).Build(), ok, fail));
            Await<SignInResult>((ok, fail) => authorization.SignIn(context, SignInParameters.NewSignInParameters()
                .WithUsernameOrEmail(username).WithPassword("Secret-123").Build(), ok, fail));

            ExtendedRealityService extendedReality = ServiceFactory.CreateService<ExtendedRealityService>();
            DiscoverServiceResult service = Await<DiscoverServiceResult>((ok, fail) => extendedReality.DiscoverService(context,
                DiscoverServiceParameters.NewDiscoverServiceParameters().WithInstanceName("lobby").WithInstanceType("default").Build(), ok, fail));
            ClientInstanceParameters.Builder parameters = service.GetClientInstanceParameters();
            Await<ExchangeSecretResult>((ok, fail) => extendedReality.GenerateAndExchangeSecret(context, parameters,
                ExchangeSecretParameters.NewExchangeSecretParameters().Build(), ok, fail));
            VRHubClientInstance client = Await<VRHubClientInstance>((ok, fail) => extendedReality.CreateClientInstance(context, parameters, ok));
            extendedReality.ConnectToInstance(context, client);
            clients.Add(client);

            // Any event of the world makes the hub send the world's events to this client.
            Assert.NotNull(client.EventBus.RequestReply(Event.NewEvent().withActivity("history::get").withWorldId(Id)
                .withCorrelationIdAutoGuid().Build(), 10));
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

        private static T Await<T>(Action<ResultHandler<T>, ErrorHandler> call)
        {
            T result = default(T);
            ErrorResult error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                call((sender, r) => { result = r; done.Set(); }, (sender, e) => { error = e; done.Set(); });
                Assert.True(done.Wait(TimeSpan.FromSeconds(15)) && error == null, "call failed: " + error);
            }
            return result;
        }
    }
}
