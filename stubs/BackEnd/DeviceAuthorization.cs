// Stand-in for the BlueCloud back end: device sign-in (/v1/device/auth). A device asks for a
// passcode (a new one each time); a signed-in user grants the device access by giving that
// passcode back (for themselves, or for ?userId=); the device then signs in with its id and
// passcode and gets a token for the granted user. Revoking ends the grant.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace StandIn.BackEnd
{
    internal static class DeviceAuthorization
    {
        private class Access
        {
            public string Passcode;
            public State.User GrantedTo;
        }

        public static void Map(WebApplication app, State state)
        {
            Dictionary<string, Access> accesses = new Dictionary<string, Access>();

            // ?deviceId= -> {deviceId, passcode}; no token.
            app.MapGet("/v1/device/auth/passcode", async context =>
            {
                string deviceId = context.Request.Query["deviceId"];
                if (string.IsNullOrEmpty(deviceId))
                {
                    throw new Failure(400, "Missing 'deviceId'");
                }
                string passcode = RandomNumberGenerator.GetString("ABCDEFGHJKLMNPQRSTUVWXYZ23456789", 8);
                lock (state.Gate)
                {
                    accesses[deviceId] = new Access { Passcode = passcode };
                }
                Console.WriteLine("Passcode for device '{0}': {1}", deviceId, passcode);
                await BackEnd.Json(context, new JObject { ["deviceId"] = deviceId, ["passcode"] = passcode });
            });

            // ?deviceId=[&userId=] with {passcode}.
            app.MapPost("/v1/device/auth/grantAccessToDevice", async context =>
            {
                JObject body = await BackEnd.Body(context);
                lock (state.Gate)
                {
                    State.User user = Subject(state, context);
                    Access access = Find(accesses, context);
                    if (access.Passcode != (string)body["passcode"])
                    {
                        throw new Failure(400, "Wrong passcode");
                    }
                    access.GrantedTo = user;
                }
                await BackEnd.Success(context, "Access granted");
            });

            app.MapPost("/v1/device/auth/revokeAccessToDevice", async context =>
            {
                lock (state.Gate)
                {
                    State.User user = Subject(state, context);
                    Access access = Find(accesses, context);
                    if (access.GrantedTo != user)
                    {
                        throw new Failure(404, "No access granted to '" + user.Username + "'");
                    }
                    access.GrantedTo = null;
                }
                await BackEnd.Success(context, "Access revoked");
            });

            app.MapPost("/v1/device/auth/isAccessToDeviceGranted", async context =>
            {
                bool granted;
                lock (state.Gate)
                {
                    State.User user = Subject(state, context);
                    granted = accesses.TryGetValue((string)context.Request.Query["deviceId"] ?? "", out Access access) && access.GrantedTo == user;
                }
                await BackEnd.Json(context, new JObject { ["granted"] = granted });
            });

            // {deviceId, passcode} -> {accessToken, tokenType}, once granted.
            app.MapPost("/v1/device/auth/signin", async context =>
            {
                JObject body = await BackEnd.Body(context);
                string token;
                lock (state.Gate)
                {
                    string deviceId = (string)body["deviceId"];
                    if (deviceId == null || !accesses.TryGetValue(deviceId, out Access access) || access.Passcode != (string)body["passcode"])
                    {
                        throw new Failure(401, "Unknown device or wrong passcode");
                    }
                    if (access.GrantedTo == null || !state.Users.Contains(access.GrantedTo))
                    {
                        throw new Failure(403, "No access granted to device '" + deviceId + "'");
                    }
                    token = state.IssueToken(access.GrantedTo, deviceId);
                }
                await BackEnd.Json(context, new JObject { ["accessToken"] = token, ["tokenType"] = "Bearer" });
            });
        }

        /// <summary>The user named by ?userId= (any tenant), else the signed-in caller.</summary>
        private static State.User Subject(State state, HttpContext context)
        {
            State.User caller = state.Authenticate(context);
            string userId = context.Request.Query["userId"];
            if (string.IsNullOrEmpty(userId))
            {
                return caller;
            }
            State.User user = state.Users.FirstOrDefault(u => u.Id.ToString() == userId);
            if (user == null)
            {
                throw new Failure(404, "Unknown user '" + userId + "'");
            }
            return user;
        }

        /// <summary>The device of ?deviceId= that asked for a passcode; 404 if none.</summary>
        private static Access Find(Dictionary<string, Access> accesses, HttpContext context)
        {
            string deviceId = context.Request.Query["deviceId"];
            if (deviceId == null || !accesses.TryGetValue(deviceId, out Access access))
            {
                throw new Failure(404, "No passcode was given to device '" + deviceId + "'");
            }
            return access;
        }
    }
}
