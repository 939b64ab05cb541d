using PrileNia.BlueCloud.Client.Model;
using PrileNia.BlueCloud.Client.Model.Config;
using PrileNia.BlueCloud.Client.Model.DeviceAuthorization;
using PrileNia.BlueCloud.Client.Model.User;
using PrileNia.BlueCloud.Client.Service;
using PrileNia.BlueCloud.Client.Service.Authorization.V1;
using PrileNia.BlueCloud.Client.Service.Config.V1;
using PrileNia.BlueCloud.Client.Service.DeviceAuthorization.V1;
using PrileNia.BlueCloud.Client.Service.User.V1;
using StandIn.BackEnd;
using Xunit;

using Auth = PrileNia.BlueCloud.Client.Model.Authorization;
using DeviceSignInParameters = PrileNia.BlueCloud.Client.Model.DeviceAuthorization.SignInParameters;
using DeviceSignInResult = PrileNia.BlueCloud.Client.Model.DeviceAuthorization.SignInResult;

namespace PrileNia.BlueCloud.Client.Tests
{
    /// <summary>The rules and error paths the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void RequestWithoutTokenGets401()
        {
            using (BackEnd backEnd = BackEnd.Start(0))
            {
                ErrorResult error = Calls.Error<GetCurrentUserResult>((ok, fail) =>
                    ServiceFactory.CreateService<UserService>().GetCurrentUser(Calls.NewContext(backEnd), ok, fail));
                Assert.Equal(401, error.Status);
                Assert.Equal("Unauthorized", error.Error);
                // The error carries the request path, not a full URL.
                Assert.Equal("/v1/user/current", error.Path);
                Assert.False(string.IsNullOrEmpty(error.Message));
            }
        }

        [Fact]
        public void ARequestWithoutAnAnswerReachesTheErrorHandler()
        {
            // Binding to port 0 lets the system pick a free loopback port; stopping the listener
            // right away leaves that port with nothing listening.
            System.Net.Sockets.TcpListener closed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            closed.Start();
            int port = ((System.Net.IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            // The context points at the closed port, so every request fails before any answer
            // arrives.
            ServiceContext context = ServiceFactory.CreateServiceContext(new System.Uri("http://127.0.0.1:" + port + "/"));

            // Even with no answer, the error still names the path that was requested.
            Assert.Equal("/v1/user/current", Calls.Error<GetCurrentUserResult>((ok, fail) =>
                ServiceFactory.CreateService<UserService>().GetCurrentUser(context, ok, fail)).Path);
            // A second service on the same context shows that the error code for no answer is
            // "ERROR_REQUEST".
            Assert.Equal("ERROR_REQUEST", Calls.Error<GetConfigResult>((ok, fail) => ServiceFactory.CreateService<ConfigService>().GetConfig(context,
                GetConfigParameters.NewGetConfigParameters().WithName("hub").Build(), ok, fail)).Error);
        }

        [Fact]
        public void NonAsciiTextSurvivesARoundTrip()
        {
            using (BackEnd backEnd = BackEnd.Start(0))
            {
                // Umlauts, an en dash and CJK characters cover two- and three-byte UTF-8
                // sequences.
                string name = "Jörg Müller – 東京";
                ServiceContext context = Calls.SignedIn(backEnd, "joerg", name);
                UserService users = ServiceFactory.CreateService<UserService>();
                Assert.Equal(name, Calls.Result<GetCurrentUserResult>((ok, fail) => users.GetCurrentUser(context, ok, fail)).Fullname);
                // Both user calls are checked, since each returns the name through its own result
                // type.
                Assert.Equal(name, Calls.Result<GetLoggedInUserResult>((ok, fail) => users.GetLoggedInUser(context, ok, fail)).Fullname);

                ConfigService configs = ServiceFactory.CreateService<ConfigService>();
                // The config data holds non-ASCII characters and a trailing newline, and both must
                // come back unchanged.
                Calls.Result<DefaultResult>((ok, fail) => configs.CreateConfig(context, CreateConfigParameters.NewCreateConfigParameters()
                    .WithName("greeting").WithData("text: Grüße ✓\n").Build(), ok, fail));
                Assert.Equal("text: Grüße ✓\n", Calls.Result<GetConfigResult>((ok, fail) => configs.GetConfig(context,
                    GetConfigParameters.NewGetConfigParameters().WithName("greeting").Build(), ok, fail)).Data);
            }
        }
    }
}
