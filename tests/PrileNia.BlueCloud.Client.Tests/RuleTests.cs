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
        public void SignInBeforeVerificationIsRefused()
        {
            using (BackEnd backEnd = BackEnd.Start(0))
            {
                ServiceContext context = Calls.NewContext(backEnd);
                AuthorizationService auth = ServiceFactory.CreateService<AuthorizationService>();
                Calls.Result<DefaultResult>((ok, fail) => auth.SignUp(context, Auth.SignUpParameters.NewSignUpParameters()
                    .WithUsername("ivan").WithEmail("ivan@example.com").WithPassword(Calls.Password).Build(), ok, fail));

                ErrorResult error = Calls.Error<Auth.SignInResult>((ok, fail) => auth.SignIn(context, Auth.SignInParameters.NewSignInParameters()
                    .WithUsernameOrEmail("ivan@example.com").WithPassword(Calls.Password).Build(), ok, fail));
                Assert.Equal(403, error.Status);
                Assert.False(context.ContainsAttribute("authorization"));
            }
        }

        [Fact]
        public void WrongOrReplacedOneTimeCodeIsRefused()
        {
            using (BackEnd backEnd = BackEnd.Start(0))
            {
                ServiceContext context = Calls.NewContext(backEnd);
                AuthorizationService auth = ServiceFactory.CreateService<AuthorizationService>();
                Calls.Result<DefaultResult>((ok, fail) => auth.SignUp(context, Auth.SignUpParameters.NewSignUpParameters()
                    .WithUsername("jana").WithEmail("jana@example.com").WithPassword(Calls.Password).Build(), ok, fail));
                string replaced = backEnd.LastOneTimeCode("jana");
                Calls.Result<DefaultResult>((ok, fail) => auth.ReverifySignedUp(context, Auth.ReverifySignedUpParameters.NewReverifySignedUpParameters()
                    .WithUsernameOrEmail("jana").Build(), ok, fail));

                foreach (string code in new[] { "000000x", replaced })
                {
                    ErrorResult error = Calls.Error<DefaultResult>((ok, fail) => auth.VerifySignedUp(context, Auth.VerifySignedUpParameters.NewVerifySignedUpParameters()
                        .WithUsernameOrEmail("jana").WithOtp(code).Build(), ok, fail));
                    Assert.Equal(400, error.Status);
                }
                Assert.Equal(400, Calls.Error<DefaultResult>((ok, fail) => auth.ChangePassword(context, Auth.ChangePasswordParameters.NewChangePasswordParameters()
                    .WithUsernameOrEmail("jana").WithOtp(replaced).WithNewPassword("other").Build(), ok, fail)).Status);
            }
        }

        [Fact]
        public void DeviceSignInBeforeGrantIsRefused()
        {
            using (BackEnd backEnd = BackEnd.Start(0))
            {
                ServiceContext user = Calls.SignedIn(backEnd, "kai");
                ServiceContext device = Calls.NewContext(backEnd);
                DeviceAuthorizationService access = ServiceFactory.CreateService<DeviceAuthorizationService>();
                string passcode = Calls.Result<GetPasscodeResult>((ok, fail) => access.GetPasscode(device,
                    GetPasscodeParameters.NewGetPasscodeParameters().WithDeviceId("hmd-9").Build(), ok, fail)).Passcode;

                Assert.Equal(403, Calls.Error<DeviceSignInResult>((ok, fail) => access.SignIn(device, DeviceSignInParameters.NewSignInParameters()
                    .WithDeviceId("hmd-9").WithPasscode(passcode).Build(), ok, fail)).Status);
                Assert.Equal(400, Calls.Error<DefaultResult>((ok, fail) => access.GrantAccessToDevice(user, GrantAccessToDeviceParameters.NewGrantAccessToDeviceParameters()
                    .WithDeviceId("hmd-9").WithPasscode("WRONG").Build(), ok, fail)).Status);
                Assert.Equal(403, Calls.Error<DeviceSignInResult>((ok, fail) => access.SignIn(device, DeviceSignInParameters.NewSignInParameters()
                    .WithDeviceId("hmd-9").WithPasscode(passcode).Build(), ok, fail)).Status);
                Assert.False(device.ContainsAttribute("authorization"));
            }
        }

        [Fact]
        public void RequestWithoutTokenGets401()
        {
            using (BackEnd backEnd = BackEnd.Start(0))
            {
                ErrorResult error = Calls.Error<GetCurrentUserResult>((ok, fail) =>
                    ServiceFactory.CreateService<UserService>().GetCurrentUser(Calls.NewContext(backEnd), ok, fail));
                Assert.Equal(401, error.Status);
                Assert.Equal("Unauthorized", error.Error);
                Assert.Equal("/v1/user/current", error.Path);
                Assert.False(string.IsNullOrEmpty(error.Message));
            }
        }

        [Fact]
        public void NonAsciiTextSurvivesARoundTrip()
        {
            using (BackEnd backEnd = BackEnd.Start(0))
            {
                string name = "Jörg Müller – 東京";
                ServiceContext context = Calls.SignedIn(backEnd, "joerg", name);
                UserService users = ServiceFactory.CreateService<UserService>();
                Assert.Equal(name, Calls.Result<GetCurrentUserResult>((ok, fail) => users.GetCurrentUser(context, ok, fail)).Fullname);
                Assert.Equal(name, Calls.Result<GetLoggedInUserResult>((ok, fail) => users.GetLoggedInUser(context, ok, fail)).Fullname);

                ConfigService configs = ServiceFactory.CreateService<ConfigService>();
                Calls.Result<DefaultResult>((ok, fail) => configs.CreateConfig(context, CreateConfigParameters.NewCreateConfigParameters()
                    .WithName("greeting").WithData("text: Grüße ✓\n").Build(), ok, fail));
                Assert.Equal("text: Grüße ✓\n", Calls.Result<GetConfigResult>((ok, fail) => configs.GetConfig(context,
                    GetConfigParameters.NewGetConfigParameters().WithName("greeting").Build(), ok, fail)).Data);
            }
        }
    }
}
