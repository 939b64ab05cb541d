/*
 * Runs one end-to-end scenario per client service against a back end that each test starts and
 * disposes, so users, devices and configs never carry over between tests. Calls.Result and
 * Calls.Error block on each call's handler pair and fail the test if the other handler runs. Most
 * tests sign a user in through Calls.SignedIn, and the returned context, which now holds the
 * token, is reused by the later calls. Tests that need a second identity or no token create
 * another context from the same back end. One-time codes are read back from the back end with
 * LastOneTimeCode.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using PrileNia.BlueCloud.Client.Model;
using PrileNia.BlueCloud.Client.Model.Config;
using PrileNia.BlueCloud.Client.Model.Device;
using PrileNia.BlueCloud.Client.Model.DeviceAuthorization;
using PrileNia.BlueCloud.Client.Model.Feature;
using PrileNia.BlueCloud.Client.Model.Mail;
using PrileNia.BlueCloud.Client.Model.Profile;
using PrileNia.BlueCloud.Client.Model.Tenant;
using PrileNia.BlueCloud.Client.Model.User;
using PrileNia.BlueCloud.Client.Service;
using PrileNia.BlueCloud.Client.Service.Authorization.V1;
using PrileNia.BlueCloud.Client.Service.Config.V1;
using PrileNia.BlueCloud.Client.Service.Device.V1;
using PrileNia.BlueCloud.Client.Service.DeviceAuthorization.V1;
using PrileNia.BlueCloud.Client.Service.Feature.V1;
using PrileNia.BlueCloud.Client.Service.Mail.V1;
using PrileNia.BlueCloud.Client.Service.Profile.V1;
using PrileNia.BlueCloud.Client.Service.Tenant.V1;
using PrileNia.BlueCloud.Client.Service.User.V1;
using StandIn.BackEnd;
using Xunit;

using Auth = PrileNia.BlueCloud.Client.Model.Authorization;
using DeviceSignInParameters = PrileNia.BlueCloud.Client.Model.DeviceAuthorization.SignInParameters;
using DeviceSignInResult = PrileNia.BlueCloud.Client.Model.DeviceAuthorization.SignInResult;
using TenantProfile = PrileNia.BlueCloud.Client.Model.Tenant.Profile;
using TenantUser = PrileNia.BlueCloud.Client.Model.Tenant.User;
using UserChangePasswordParameters = PrileNia.BlueCloud.Client.Model.User.ChangePasswordParameters;

namespace PrileNia.BlueCloud.Client.Tests
{
    /// <summary>One test per job a caller does with the client, against the back end stand-in.</summary>
    public class JobTests
    {
        [Fact]
        public void Account()
        {
            using (BackEnd backEnd = BackEnd.Start(0))
            {
                ServiceContext context = Calls.NewContext(backEnd);
                AuthorizationService auth = ServiceFactory.CreateService<AuthorizationService>();

                Calls.Result<DefaultResult>((ok, fail) => auth.SignUp(context, Auth.SignUpParameters.NewSignUpParameters()
                    .WithUsername("anna").WithEmail("anna+vr@example.com").WithPassword("first-pw").WithFullname("Anna A").Build(), ok, fail));
                // Captured so the next assertion can show that ReverifySignedUp issued a different
                // code.
                string firstCode = backEnd.LastOneTimeCode("anna");
                Calls.Result<DefaultResult>((ok, fail) => auth.ReverifySignedUp(context, Auth.ReverifySignedUpParameters.NewReverifySignedUpParameters()
                    .WithUsernameOrEmail("anna+vr@example.com").Build(), ok, fail));
                Assert.NotEqual(firstCode, backEnd.LastOneTimeCode("anna"));
                // Verification uses the newest code, looked up by username, although the request
                // names the user by e-mail.
                Calls.Result<DefaultResult>((ok, fail) => auth.VerifySignedUp(context, Auth.VerifySignedUpParameters.NewVerifySignedUpParameters()
                    .WithUsernameOrEmail("anna+vr@example.com").WithOtp(backEnd.LastOneTimeCode("anna")).Build(), ok, fail));

                // ResetPassword issues a code, and ChangePassword consumes it together with the
                // new password.
                Calls.Result<DefaultResult>((ok, fail) => auth.ResetPassword(context, Auth.ResetPasswordParameters.NewResetPasswordParameters()
                    .WithUsernameOrEmail("anna+vr@example.com").Build(), ok, fail));
                Calls.Result<DefaultResult>((ok, fail) => auth.ChangePassword(context, Auth.ChangePasswordParameters.NewChangePasswordParameters()
                    .WithUsernameOrEmail("anna+vr@example.com").WithOtp(backEnd.LastOneTimeCode("anna")).WithNewPassword("second-pw").Build(), ok, fail));

                Auth.SignInResult signedIn = Calls.Result<Auth.SignInResult>((ok, fail) => auth.SignIn(context, Auth.SignInParameters.NewSignInParameters()
                    .WithUsernameOrEmail("anna").WithPassword("second-pw").Build(), ok, fail));
                Assert.Equal("Bearer", signedIn.TokenType);
                // SignIn stores the token in the context's authorization attribute as "Bearer
                // <token>", and later calls on the same context carry it from there.
                Assert.Equal("Bearer " + signedIn.AccessToken, context.GetAttribute<string>("authorization"));

                // The first password now fails with 401, and the ErrorResult also carries the
                // request path.
                ErrorResult error = Calls.Error<Auth.SignInResult>((ok, fail) => auth.SignIn(context, Auth.SignInParameters.NewSignInParameters()
                    .WithUsernameOrEmail("anna").WithPassword("first-pw").Build(), ok, fail));
                Assert.Equal(401, error.Status);
                Assert.Equal("/v1/auth/signin", error.Path);
            }
        }

        [Fact]
        public void Users()
        {
            using (BackEnd backEnd = BackEnd.Start(0))
            {
                // ben is signed in, and every call below acts as ben.
                ServiceContext context = Calls.SignedIn(backEnd, "ben", "Ben Brown");
                UserService users = ServiceFactory.CreateService<UserService>();

                GetCurrentUserResult current = Calls.Result<GetCurrentUserResult>((ok, fail) => users.GetCurrentUser(context, ok, fail));
                Assert.Equal("ben@example.com", current.Email);
                GetLoggedInUserResult loggedIn = Calls.Result<GetLoggedInUserResult>((ok, fail) => users.GetLoggedInUser(context, ok, fail));
                Assert.Equal("ben", loggedIn.Username);
                Assert.Equal(current.Id, loggedIn.Id);

                // ben's own username is taken, while carl's e-mail is still free because carl does
                // not exist yet.
                Assert.False(Calls.Result<CheckUsernameAvailabilityResult>((ok, fail) => users.CheckUsernameAvailability(context,
                    CheckUsernameAvailabilityParameters.NewCheckUsernameAvailabilityParameters().WithUsername("ben").Build(), ok, fail)).Available);
                Assert.True(Calls.Result<CheckEmailAvailabilityResult>((ok, fail) => users.CheckEmailAvailability(context,
                    CheckEmailAvailabilityParameters.NewCheckEmailAvailabilityParameters().WithEmail("carl@example.com").Build(), ok, fail)).Available);

                Calls.Result<DefaultResult>((ok, fail) => users.CreateUser(context, CreateUserParameters.NewCreateUserParameters()
                    .WithUsername("carl").WithEmail("carl@example.com").WithPassword("carl-pw").WithFullname("Carl Brown").WithEnabled(true).Build(), ok, fail));
                // RegisterUser leaves a one-time code for dora, which is checked only for being
                // non-null.
                Calls.Result<DefaultResult>((ok, fail) => users.RegisterUser(context, RegisterUserParameters.NewRegisterUserParameters()
                    .WithUsername("dora").WithEmail("dora@example.com").WithPassword("dora-pw").WithFullname("Dora D").Build(), ok, fail));
                Assert.NotNull(backEnd.LastOneTimeCode("dora"));

                // A full-name search for "brown" matches both Ben Brown and Carl Brown despite the
                // case difference. The names are sorted before comparing because the result order
                // is not part of the check.
                SearchUsersResult browns = Calls.Result<SearchUsersResult>((ok, fail) => users.SearchUsers(context,
                    SearchUsersParameters.NewSearchUsersParameters().WithFullname("brown").Build(), ok, fail));
                Assert.Equal(new[] { "ben", "carl" }, browns.Content.Select(u => u.Username).OrderBy(n => n));

                // Renames carl and sets two roles, which GetUser returns in the order given.
                Calls.Result<DefaultResult>((ok, fail) => users.UpdateUser(context, UpdateUserParameters.NewUpdateUserParameters()
                    .WithCurrentUsername("carl").WithFullname("Carl Green").WithEnabled(true).WithRoles("USER", "ADMIN").Build(), ok, fail));
                GetUserResult carl = Calls.Result<GetUserResult>((ok, fail) => users.GetUser(context,
                    GetUserParameters.NewGetUserParameters().WithUsername("carl").Build(), ok, fail));
                Assert.Equal("Carl Green", carl.Fullname);
                Assert.Equal(new[] { "USER", "ADMIN" }, carl.Roles);

                // ben changes carl's password without a code, and a fresh context without a token
                // then signs in as carl with it.
                Calls.Result<DefaultResult>((ok, fail) => users.ChangePassword(context, UserChangePasswordParameters.NewChangePasswordParameters()
                    .WithCurrentUsername("carl").WithNewPassword("carl-pw-2").Build(), ok, fail));
                ServiceContext carlContext = Calls.NewContext(backEnd);
                Calls.Result<Auth.SignInResult>((ok, fail) => ServiceFactory.CreateService<AuthorizationService>().SignIn(carlContext,
                    Auth.SignInParameters.NewSignInParameters().WithUsernameOrEmail("carl").WithPassword("carl-pw-2").Build(), ok, fail));

                Calls.Result<DefaultResult>((ok, fail) => users.DeleteUser(context,
                    DeleteUserParameters.NewDeleteUserParameters().WithUsername("dora").Build(), ok, fail));
                // Once dora is deleted, fetching her answers 404.
                Assert.Equal(404, Calls.Error<GetUserResult>((ok, fail) => users.GetUser(context,
                    GetUserParameters.NewGetUserParameters().WithUsername("dora").Build(), ok, fail)).Status);
            }
        }

        /// <summary>
        /// Target type for the application config's JSON; the test shows that the lower-case keys
        /// channel and retries fill these fields.
        /// </summary>
        private class LauncherSettings
        {
            public string Channel;
            public int Retries;
        }

        [Fact]
        public void Config()
        {
            using (BackEnd backEnd = BackEnd.Start(0))
            {
                ServiceContext context = Calls.SignedIn(backEnd, "cleo");
                ConfigService configs = ServiceFactory.CreateService<ConfigService>();

                // The config data is plain text, and the same string comes back unchanged.
                Calls.Result<DefaultResult>((ok, fail) => configs.CreateConfig(context, CreateConfigParameters.NewCreateConfigParameters()
                    .WithName("hub").WithData("region: eu\nslots: 4\n").Build(), ok, fail));
                Assert.Equal("region: eu\nslots: 4\n", Calls.Result<GetConfigResult>((ok, fail) => configs.GetConfig(context,
                    GetConfigParameters.NewGetConfigParameters().WithName("hub").Build(), ok, fail)).Data);
                Calls.Result<DefaultResult>((ok, fail) => configs.UpdateConfig(context, UpdateConfigParameters.NewUpdateConfigParameters()
                    .WithName("hub").WithData("region: us\n").Build(), ok, fail));
                Assert.Equal("region: us\n", Calls.Result<GetConfigResult>((ok, fail) => configs.GetConfig(context,
                    GetConfigParameters.NewGetConfigParameters().WithName("hub").Build(), ok, fail)).Data);
                Calls.Result<DefaultResult>((ok, fail) => configs.DeleteConfig(context,
                    DeleteConfigParameters.NewDeleteConfigParameters().WithName("hub").Build(), ok, fail));
                // After the delete, reading the same name answers 404.
                Assert.Equal(404, Calls.Error<GetConfigResult>((ok, fail) => configs.GetConfig(context,
                    GetConfigParameters.NewGetConfigParameters().WithName("hub").Build(), ok, fail)).Status);

                // An application config is the config named "application/<name>"; it reads without a token.
                Calls.Result<DefaultResult>((ok, fail) => configs.CreateConfig(context, CreateConfigParameters.NewCreateConfigParameters()
                    .WithName("application/launcher").WithData("{\"channel\":\"beta\",\"retries\":3}").Build(), ok, fail));
                GetApplicationConfigResult application = Calls.Result<GetApplicationConfigResult>((ok, fail) => configs.GetApplicationConfig(
                    Calls.NewContext(backEnd), GetApplicationConfigParameters.NewGetApplicationConfigParameters().WithName("launcher").Build(), ok, fail));
                // GetConfig<T> turns the stored JSON into a LauncherSettings instance.
                LauncherSettings settings = application.GetConfig<LauncherSettings>();
                Assert.Equal("beta", settings.Channel);
                Assert.Equal(3, settings.Retries);
            }
        }

        [Fact]
        public void Devices()
        {
            using (BackEnd backEnd = BackEnd.Start(0))
            {
                ServiceContext context = Calls.SignedIn(backEnd, "dave");
                DeviceService devices = ServiceFactory.CreateService<DeviceService>();
                string userId = Calls.Result<GetLoggedInUserResult>((ok, fail) =>
                    ServiceFactory.CreateService<UserService>().GetLoggedInUser(context, ok, fail)).Id;

                // Added out of order; each name takes the id's suffix, so "hmd-3" becomes "Headset
                // 3" through Substring(4).
                foreach (string id in new[] { "hmd-3", "hmd-1", "hmd-2" })
                {
                    Calls.Result<DefaultResult>((ok, fail) => devices.AddDevice(context, AddDeviceParameters.NewAddDeviceParameters()
                        .WithDeviceId(id).WithName("Headset " + id.Substring(4)).Build(), ok, fail));
                }
                GetDeviceResult device = Calls.Result<GetDeviceResult>((ok, fail) => devices.GetDevice(context,
                    GetDeviceParameters.NewGetDeviceParameters().WithDeviceId("hmd-2").WithUserId(userId).Build(), ok, fail));
                Assert.Equal("Headset 2", device.Name);
                Assert.Equal(userId, device.UserId);

                // The name search "headset" matches all three. Page 0 of size 2 returns hmd-1 and
                // hmd-2, not insertion order, with 3 elements in total over 2 pages.
                SearchDevicesResult first = Calls.Result<SearchDevicesResult>((ok, fail) => devices.SearchDevices(context,
                    SearchDevicesParameters.NewSearchDevicesParameters().WithDeviceName("headset").WithPage(0).WithSize(2).Build(), ok, fail));
                Assert.Equal(new[] { "hmd-1", "hmd-2" }, first.Content.Select(d => d.Id));
                Assert.Equal(3, first.TotalElements);
                Assert.Equal(2, first.TotalPages);
                // Page 1, this time filtered by user id, holds only the remaining device, hmd-3.
                SearchDevicesResult second = Calls.Result<SearchDevicesResult>((ok, fail) => devices.SearchDevices(context,
                    SearchDevicesParameters.NewSearchDevicesParameters().WithUserId(userId).WithPage(1).WithSize(2).Build(), ok, fail));
                Assert.Equal("hmd-3", Assert.Single(second.Content).Id);

                Calls.Result<DefaultResult>((ok, fail) => devices.RemoveDevice(context,
                    RemoveDeviceParameters.NewRemoveDeviceParameters().WithDeviceId("hmd-2").Build(), ok, fail));
                // After the removal, GetDevice without a user id answers 404.
                Assert.Equal(404, Calls.Error<GetDeviceResult>((ok, fail) => devices.GetDevice(context,
                    GetDeviceParameters.NewGetDeviceParameters().WithDeviceId("hmd-2").Build(), ok, fail)).Status);
            }
        }

        [Fact]
        public void DeviceAuthorization()
        {
            using (BackEnd backEnd = BackEnd.Start(0))
            {
                ServiceContext user = Calls.SignedIn(backEnd, "erin");
                // A second context without a token acts as the device.
                ServiceContext device = Calls.NewContext(backEnd);
                DeviceAuthorizationService access = ServiceFactory.CreateService<DeviceAuthorizationService>();

                // The device asks for a passcode for hmd-7 without being signed in.
                GetPasscodeResult passcode = Calls.Result<GetPasscodeResult>((ok, fail) => access.GetPasscode(device,
                    GetPasscodeParameters.NewGetPasscodeParameters().WithDeviceId("hmd-7").Build(), ok, fail));
                Assert.Equal("hmd-7", passcode.DeviceId);
                // The signed-in user grants access to hmd-7 with that passcode.
                Calls.Result<DefaultResult>((ok, fail) => access.GrantAccessToDevice(user, GrantAccessToDeviceParameters.NewGrantAccessToDeviceParameters()
                    .WithDeviceId("hmd-7").WithPasscode(passcode.Passcode).Build(), ok, fail));

                // The device signs in with the passcode, and from then on GetCurrentUser on its
                // context reports erin.
                Calls.Result<DeviceSignInResult>((ok, fail) => access.SignIn(device, DeviceSignInParameters.NewSignInParameters()
                    .WithDeviceId("hmd-7").WithPasscode(passcode.Passcode).Build(), ok, fail));
                Assert.Equal("erin", Calls.Result<GetCurrentUserResult>((ok, fail) =>
                    ServiceFactory.CreateService<UserService>().GetCurrentUser(device, ok, fail)).Username);

                Assert.True(Calls.Result<IsAccessToDeviceGrantedAccessibilityResult>((ok, fail) => access.IsAccessToDeviceGranted(user,
                    IsAccessToDeviceGrantedParameters.NewIsAccessToDeviceGrantedParameters().WithDeviceId("hmd-7").Build(), ok, fail)).Granted);
                // After revocation the granted flag is false, and a new device sign-in with the
                // old passcode is refused with 403.
                Calls.Result<DefaultResult>((ok, fail) => access.RevokeAccessToDevice(user,
                    RevokeAccessToDeviceParameters.NewRevokeAccessToDeviceParameters().WithDeviceId("hmd-7").Build(), ok, fail));
                Assert.False(Calls.Result<IsAccessToDeviceGrantedAccessibilityResult>((ok, fail) => access.IsAccessToDeviceGranted(user,
                    IsAccessToDeviceGrantedParameters.NewIsAccessToDeviceGrantedParameters().WithDeviceId("hmd-7").Build(), ok, fail)).Granted);
                Assert.Equal(403, Calls.Error<DeviceSignInResult>((ok, fail) => access.SignIn(Calls.NewContext(backEnd), DeviceSignInParameters.NewSignInParameters()
                    .WithDeviceId("hmd-7").WithPasscode(passcode.Passcode).Build(), ok, fail)).Status);
            }
        }

        [Fact]
        public void Features()
        {
            using (BackEnd backEnd = BackEnd.Start(0))
            {
                // The launcher feature group comes back with autoUpdate enabled and betaChannel
                // disabled.
                GetFeaturesResult features = Calls.Result<GetFeaturesResult>((ok, fail) => ServiceFactory.CreateService<FeatureService>().GetFeatures(
                    Calls.SignedIn(backEnd, "finn"), GetFeaturesParameters.NewGetFeaturesParameters().WithFeatureGroupName("launcher").Build(), ok, fail));
                Assert.True(features.Features["autoUpdate"].Enabled);
                Assert.False(features.Features["betaChannel"].Enabled);
            }
        }

        [Fact]
        public void Profile()
        {
            using (BackEnd backEnd = BackEnd.Start(0))
            {
                ServiceContext context = Calls.SignedIn(backEnd, "gina");
                ProfileService profiles = ServiceFactory.CreateService<ProfileService>();

                // All four profile fields round-trip and are compared together as a tuple.
                Calls.Result<DefaultResult>((ok, fail) => profiles.SetProfile(context, SetProfileParameters.NewSetProfileParameters()
                    .WithUsername("gina").WithOrganization("Labs").WithDepartment("R&D").WithLocation("Oslo").WithFunction("Engineer").Build(), ok, fail));
                GetProfileResult profile = Calls.Result<GetProfileResult>((ok, fail) => profiles.GetProfile(context,
                    GetProfileParameters.NewGetProfileParameters().WithUsername("gina").Build(), ok, fail));
                Assert.Equal(("Labs", "R&D", "Oslo", "Engineer"), (profile.Organization, profile.Department, profile.Location, profile.Function));
            }
        }

        [Fact]
        public void Tenant()
        {
            using (BackEnd backEnd = BackEnd.Start(0))
            {
                // No one signs in first: the availability check and the tenant registration both
                // run on a context without a token.
                ServiceContext context = Calls.NewContext(backEnd);
                TenantService tenants = ServiceFactory.CreateService<TenantService>();

                Assert.True(Calls.Result<CheckTenantAvailabilityResult>((ok, fail) => tenants.CheckTenantAvailability(context,
                    CheckTenantAvailabilityParameters.NewCheckTenantAvailabilityParameters().WithName("acme").Build(), ok, fail)).Available);
                // A single call creates the tenant together with its admin user and admin profile.
                Calls.Result<DefaultResult>((ok, fail) => tenants.RegisterTenant(context, RegisterTenantParameters.NewRegisterTenantParameters()
                    .WithName("acme")
                    .WithAdminUser(TenantUser.NewUser().WithName("root").WithEmail("root@acme.example").WithPassword("root-pw").WithFullname("Root R").Build())
                    .WithAdminProfile(TenantProfile.NewProfile().WithOrganization("Acme").WithDepartment("IT").WithLocation("Lyon").WithFunction("Admin").Build())
                    .Build(), ok, fail));
                // The same name is no longer available once registered.
                Assert.False(Calls.Result<CheckTenantAvailabilityResult>((ok, fail) => tenants.CheckTenantAvailability(context,
                    CheckTenantAvailabilityParameters.NewCheckTenantAvailabilityParameters().WithName("acme").Build(), ok, fail)).Available);

                // The admin signs in to the new tenant and finds their profile.
                Calls.Result<Auth.SignInResult>((ok, fail) => ServiceFactory.CreateService<AuthorizationService>().SignIn(context,
                    Auth.SignInParameters.NewSignInParameters().WithTenantName("acme").WithUsernameOrEmail("root").WithPassword("root-pw").Build(), ok, fail));
                // The context now holds root's token from the sign-in with tenant name acme, so
                // the logged-in user belongs to acme and has the ADMIN role.
                GetLoggedInUserResult admin = Calls.Result<GetLoggedInUserResult>((ok, fail) =>
                    ServiceFactory.CreateService<UserService>().GetLoggedInUser(context, ok, fail));
                Assert.Equal("acme", admin.TenantName);
                Assert.Contains("ADMIN", admin.Roles);
                Assert.Equal("Lyon", Calls.Result<GetProfileResult>((ok, fail) => ServiceFactory.CreateService<ProfileService>().GetProfile(context,
                    GetProfileParameters.NewGetProfileParameters().WithUsername("root").Build(), ok, fail)).Location);
            }
        }

        [Fact]
        public void Mail()
        {
            using (BackEnd backEnd = BackEnd.Start(0))
            {
                // The attachment bytes 104, 105 are the ASCII text "hi", which the check below
                // decodes back.
                Calls.Result<DefaultResult>((ok, fail) => ServiceFactory.CreateService<MailService>().SendMessage(Calls.SignedIn(backEnd, "hugo"),
                    SendMessageParameters.NewSendMessageParameters().WithMailAccountName("noreply").WithMessage(Message.NewMessage()
                        .WithFrom("noreply@example.com").WithTo("hugo@example.com").WithSubject("Welcome").WithText("Hello Hugo")
                        .WithAttachment("text/plain", new byte[] { 104, 105 }, "ATTACHMENT", "hi.txt")).Build(), ok, fail));

                // SentMail returns the JSON bodies the back end received, and exactly one message
                // is expected.
                JObject sent = Assert.Single(backEnd.SentMail());
                Assert.Equal("noreply", (string)sent["mailAccountName"]);
                Assert.Equal("Welcome", (string)sent["message"]["subject"]);
                // Attachment data arrives Base64-encoded, and decoding it gives back "hi".
                JToken attachment = sent["message"]["contents"].Single(c => (string)c["fileName"] == "hi.txt");
                Assert.Equal("hi", System.Text.Encoding.ASCII.GetString(Convert.FromBase64String((string)attachment["data"])));
                // Parameters built with a template and no message print an empty Message field in
                // ToString.
                Assert.Contains("Message=]", SendMessageParameters.NewSendMessageParameters().WithMailAccountName("noreply")
                    .WithTemplate(Template.NewTemplate().WithName("welcome")).Build().ToString());
            }
        }
    }
}
