// Stand-in for the BlueCloud back end: the user service (/v1/user). Every call but the two
// availability checks and registration needs a token; the caller acts within the tenant of the
// token. Search matches parts of username, e-mail and full name (any case); accessLevel FULL
// means the role ADMIN, RESTRICTED its absence.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace StandIn.BackEnd
{
    internal static class Users
    {
        public static void Map(WebApplication app, State state)
        {
            app.MapGet("/v1/user/current", async context =>
            {
                JObject answer;
                lock (state.Gate)
                {
                    State.User user = state.Authenticate(context);
                    answer = new JObject
                    {
                        ["id"] = user.Id.ToString(),
                        ["username"] = user.Username,
                        ["email"] = user.Email,
                        ["fullname"] = user.Fullname
                    };
                }
                await BackEnd.Json(context, answer);
            });

            app.MapGet("/v1/user/checkUsernameAvailability", async context =>
            {
                bool available;
                lock (state.Gate)
                {
                    available = state.FindUser(state.TenantOfHeadersOrToken(context), context.Request.Query["username"]) == null;
                }
                await BackEnd.Json(context, new JObject { ["available"] = available });
            });

            app.MapGet("/v1/user/checkEmailAvailability", async context =>
            {
                bool available;
                lock (state.Gate)
                {
                    available = state.FindUser(state.TenantOfHeadersOrToken(context), context.Request.Query["email"]) == null;
                }
                await BackEnd.Json(context, new JObject { ["available"] = available });
            });

            // ?username=&email=&fullname=&accessLevel= -> {content:[user]}.
            app.MapGet("/v1/user/search", async context =>
            {
                IQueryCollection query = context.Request.Query;
                JArray content;
                lock (state.Gate)
                {
                    State.Tenant tenant = state.Authenticate(context).Tenant;
                    IEnumerable<State.User> found = state.Users.Where(u => u.Tenant == tenant
                        && Contains(u.Username, query["username"])
                        && Contains(u.Email, query["email"])
                        && Contains(u.Fullname, query["fullname"]));
                    string accessLevel = query["accessLevel"];
                    if (!string.IsNullOrEmpty(accessLevel))
                    {
                        found = found.Where(u => u.Roles.Contains("ADMIN") == (accessLevel == "FULL"));
                    }
                    content = new JArray(found.Select(ToJson));
                }
                await BackEnd.Json(context, new JObject { ["content"] = content });
            });

            app.MapGet("/v1/user/{username}", async context =>
            {
                JObject answer;
                lock (state.Gate)
                {
                    answer = ToJson(Named(state, context));
                }
                await BackEnd.Json(context, answer);
            });

            // {username, email, password, fullname, enabled, roles}: a verified user, made by a
            // signed-in one (role USER unless roles are given).
            app.MapPost("/v1/user", async context =>
            {
                JObject body = await BackEnd.Body(context);
                lock (state.Gate)
                {
                    State.User user = Accounts.NewUser(state, state.Authenticate(context).Tenant, body);
                    user.Verified = true;
                    user.Enabled = (bool?)body["enabled"] ?? true;
                    if (body["roles"] is JArray roles && roles.Count > 0)
                    {
                        user.Roles = roles.Select(r => (string)r).ToList();
                    }
                }
                await BackEnd.Success(context, "User created");
            });

            // Like sign-up: an unverified user and a one-time code; the token is optional.
            app.MapPost("/v1/user/register", async context =>
            {
                JObject body = await BackEnd.Body(context);
                lock (state.Gate)
                {
                    Accounts.SignUp(state, state.TenantOfHeadersOrToken(context), body);
                }
                await BackEnd.Success(context, "User registered; the one-time code was sent");
            });

            // {username, email, fullname, enabled, roles}; null fields stay as they are.
            app.MapPut("/v1/user/{username}", async context =>
            {
                JObject body = await BackEnd.Body(context);
                lock (state.Gate)
                {
                    State.User user = Named(state, context);
                    string username = (string)body["username"];
                    string email = (string)body["email"];
                    State.User other = state.Users.FirstOrDefault(u => u != user && u.Tenant == user.Tenant
                        && (u.Username == username || u.Email == email));
                    if (other != null)
                    {
                        throw new Failure(409, "Username or e-mail already taken");
                    }
                    user.Username = username ?? user.Username;
                    user.Email = email ?? user.Email;
                    user.Fullname = (string)body["fullname"] ?? user.Fullname;
                    user.Enabled = (bool?)body["enabled"] ?? user.Enabled;
                    if (body["roles"] is JArray roles)
                    {
                        user.Roles = roles.Select(r => (string)r).ToList();
                    }
                }
                await BackEnd.Success(context, "User updated");
            });

            app.MapDelete("/v1/user/{username}", async context =>
            {
                lock (state.Gate)
                {
                    state.Users.Remove(Named(state, context));
                }
                await BackEnd.Success(context, "User deleted");
            });

            // {newPassword}.
            app.MapPost("/v1/user/{username}/changePassword", async context =>
            {
                JObject body = await BackEnd.Body(context);
                lock (state.Gate)
                {
                    Named(state, context).Password = Accounts.Required(body, "newPassword");
                }
                await BackEnd.Success(context, "Password changed");
            });
        }

        public static JObject ToJson(State.User user)
        {
            return new JObject
            {
                ["id"] = user.Id.ToString(),
                ["username"] = user.Username,
                ["email"] = user.Email,
                ["fullname"] = user.Fullname,
                ["enabled"] = user.Enabled,
                ["roles"] = new JArray(user.Roles)
            };
        }

        /// <summary>The user of the path in the caller's tenant; 404 if none.</summary>
        public static State.User Named(State state, HttpContext context)
        {
            State.Tenant tenant = state.Authenticate(context).Tenant;
            string username = (string)context.Request.RouteValues["username"];
            State.User user = state.Users.FirstOrDefault(u => u.Tenant == tenant && u.Username == username);
            if (user == null)
            {
                throw new Failure(404, "Unknown user '" + username + "'");
            }
            return user;
        }

        private static bool Contains(string value, string part)
        {
            return string.IsNullOrEmpty(part) || (value != null && value.Contains(part, StringComparison.OrdinalIgnoreCase));
        }
    }
}
