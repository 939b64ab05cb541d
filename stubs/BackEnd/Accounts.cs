// Stand-in for the BlueCloud back end: sign-up, verification, password reset and sign-in
// (/v1/auth). One-time codes go to the log (and stay readable through BackEnd.LastOneTimeCode)
// instead of being mailed.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace StandIn.BackEnd
{
    internal static class Accounts
    {
        public static void Map(WebApplication app, State state)
        {
            // {username, email, password, fullname} -> an unverified user and a one-time code.
            app.MapPost("/v1/auth/signup", async context =>
            {
                JObject body = await BackEnd.Body(context);
                lock (state.Gate)
                {
                    SignUp(state, state.TenantOf(context), body);
                }
                await BackEnd.Success(context, "Signed up; the one-time code was sent");
            });

            app.MapPost("/v1/auth/verifySignedUp", async context =>
            {
                lock (state.Gate)
                {
                    State.User user = UserWithCode(state, context);
                    user.Verified = true;
                    user.Otp = null;
                }
                await BackEnd.Success(context, "Verified");
            });

            app.MapPost("/v1/auth/reverifySignedUp", async context =>
            {
                lock (state.Gate)
                {
                    State.User user = NamedUser(state, context);
                    if (user.Verified)
                    {
                        throw new Failure(409, "User '" + user.Username + "' is already verified");
                    }
                    state.IssueOtp(user);
                }
                await BackEnd.Success(context, "A new one-time code was sent");
            });

            app.MapPost("/v1/auth/resetPassword", async context =>
            {
                lock (state.Gate)
                {
                    state.IssueOtp(NamedUser(state, context));
                }
                await BackEnd.Success(context, "A one-time code for the new password was sent");
            });

            // ?usernameOrEmail=&otp= with {newPassword}.
            app.MapPost("/v1/auth/changePassword", async context =>
            {
                JObject body = await BackEnd.Body(context);
                lock (state.Gate)
                {
                    State.User user = UserWithCode(state, context);
                    user.Password = Required(body, "newPassword");
                    user.Otp = null;
                }
                await BackEnd.Success(context, "Password changed");
            });

            // {usernameOrEmail, password} -> {accessToken, tokenType}.
            app.MapPost("/v1/auth/signin", async context =>
            {
                JObject body = await BackEnd.Body(context);
                string token;
                lock (state.Gate)
                {
                    State.User user = state.FindUser(state.TenantOf(context), (string)body["usernameOrEmail"]);
                    if (user == null || user.Password != (string)body["password"])
                    {
                        throw new Failure(401, "Bad credentials");
                    }
                    if (!user.Verified)
                    {
                        throw new Failure(403, "User '" + user.Username + "' is not verified");
                    }
                    if (!user.Enabled)
                    {
                        throw new Failure(403, "User '" + user.Username + "' is disabled");
                    }
                    token = state.IssueToken(user);
                }
                await BackEnd.Json(context, new JObject { ["accessToken"] = token, ["tokenType"] = "Bearer" });
            });
        }

        /// <summary>
        /// A new unverified, enabled user with role USER and a one-time code (sign-up and user
        /// registration).
        /// </summary>
        public static State.User SignUp(State state, State.Tenant tenant, JObject body)
        {
            State.User user = NewUser(state, tenant, body);
            state.IssueOtp(user);
            return user;
        }

        /// <summary>
        /// A new enabled user from {username, email, password, fullname}; 409 if the username or
        /// the e-mail is taken in the tenant.
        /// </summary>
        public static State.User NewUser(State state, State.Tenant tenant, JObject body)
        {
            string username = Required(body, "username");
            string email = Required(body, "email");
            if (state.FindUser(tenant, username) != null || state.FindUser(tenant, email) != null)
            {
                throw new Failure(409, "Username or e-mail already taken");
            }
            State.User user = new State.User
            {
                Tenant = tenant,
                Username = username,
                Email = email,
                Password = Required(body, "password"),
                Fullname = (string)body["fullname"],
                Enabled = true
            };
            user.Roles.Add("USER");
            state.Users.Add(user);
            return user;
        }

        public static string Required(JObject body, string name)
        {
            string value = (string)body[name];
            if (string.IsNullOrEmpty(value))
            {
                throw new Failure(400, "Missing '" + name + "'");
            }
            return value;
        }

        /// <summary>The user named by ?usernameOrEmail= in the request's tenant; 404 if none.</summary>
        private static State.User NamedUser(State state, HttpContext context)
        {
            string usernameOrEmail = context.Request.Query["usernameOrEmail"];
            State.User user = state.FindUser(state.TenantOf(context), usernameOrEmail);
            if (user == null)
            {
                throw new Failure(404, "Unknown user '" + usernameOrEmail + "'");
            }
            return user;
        }

        /// <summary>The named user, if ?otp= is their last one-time code; 400 otherwise.</summary>
        private static State.User UserWithCode(State state, HttpContext context)
        {
            State.User user = NamedUser(state, context);
            if (user.Otp == null || user.Otp != (string)context.Request.Query["otp"])
            {
                throw new Failure(400, "Wrong or used one-time code");
            }
            return user;
        }
    }
}
