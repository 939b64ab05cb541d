using System;
using System.Threading;
using PrileNia.BlueCloud.Client.Model;
using PrileNia.BlueCloud.Client.Model.Authorization;
using PrileNia.BlueCloud.Client.Service;
using PrileNia.BlueCloud.Client.Service.Authorization.V1;
using StandIn.BackEnd;
using Xunit;

namespace PrileNia.BlueCloud.Client.Tests
{
    /// <summary>
    /// Waits for the handler pair of a service call, and signs users up and in against the
    /// back end stand-in, the way a caller does it through ServiceFactory. The VR hub client's
    /// tests build their helpers on it.
    /// </summary>
    public class Calls
    {
        public const string Password = "Secret-123";

        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);

        /// <summary>
        /// Runs the call with a handler pair and waits for one of them: the result of the result
        /// handler; fails the test if the error handler runs instead, or neither within
        /// <see cref="Timeout"/>. Example:
        /// <c>Calls.Result&lt;DefaultResult&gt;((ok, fail) =&gt; service.SignUp(context, parameters, ok, fail))</c>
        /// </summary>
        public static T Result<T>(Action<ResultHandler<T>, ErrorHandler> call)
        {
            (T result, ErrorResult error, bool failed) = Await(call);
            Assert.False(failed, "the error handler ran: " + error);
            return result;
        }

        /// <summary>
        /// Like <see cref="Result{T}"/>, but the error handler has to run: its ErrorResult
        /// (null if the answer had no JSON body).
        /// </summary>
        public static ErrorResult Error<T>(Action<ResultHandler<T>, ErrorHandler> call)
        {
            (T result, ErrorResult error, bool failed) = Await(call);
            Assert.True(failed, "the result handler ran: " + result);
            return error;
        }

        private static (T result, ErrorResult error, bool failed) Await<T>(Action<ResultHandler<T>, ErrorHandler> call)
        {
            T result = default(T);
            ErrorResult error = null;
            bool failed = false;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                call((sender, r) => { result = r; done.Set(); }, (sender, e) => { error = e; failed = true; done.Set(); });
                Assert.True(done.Wait(Timeout), "no handler ran within " + Timeout);
            }
            return (result, error, failed);
        }

        /// <summary>A context for the stand-in, with no token.</summary>
        public static ServiceContext NewContext(BackEnd backEnd)
        {
            return ServiceFactory.CreateServiceContext(new Uri(backEnd.BaseUrl));
        }

        /// <summary>
        /// Signs up <paramref name="username"/> (e-mail username@example.com, password
        /// <see cref="Password"/>) in the default tenant, verifies with the one-time code the
        /// stand-in logged and signs in: a new context holding the token, on the stand-in's http
        /// address unless <paramref name="baseUrl"/> names another.
        /// </summary>
        public static ServiceContext SignedIn(BackEnd backEnd, string username, string fullname = "Test User", string baseUrl = null)
        {
            ServiceContext context = baseUrl == null ? NewContext(backEnd) : ServiceFactory.CreateServiceContext(new Uri(baseUrl));
            AuthorizationService auth = ServiceFactory.CreateService<AuthorizationService>();
            Result<DefaultResult>((ok, fail) => auth.SignUp(context, SignUpParameters.NewSignUpParameters()
                .WithUsername(username).WithEmail(username + "@example.com").WithPassword(Password).WithFullname(fullname).Build(), ok, fail));
            Result<DefaultResult>((ok, fail) => auth.VerifySignedUp(context, VerifySignedUpParameters.NewVerifySignedUpParameters()
                .WithUsernameOrEmail(username).WithOtp(backEnd.LastOneTimeCode(username)).Build(), ok, fail));
            Result<SignInResult>((ok, fail) => auth.SignIn(context, SignInParameters.NewSignInParameters()
                .WithUsernameOrEmail(username).WithPassword(Password).Build(), ok, fail));
            return context;
        }
    }
}
