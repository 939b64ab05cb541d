// Stand-in for the BlueCloud back end: the device registry (/v1/device), per tenant, for a
// signed-in caller. A device belongs to a user (userId, the caller's unless given). Search filters
// by deviceId and userId (equal) and deviceName (part of the name, any case), ordered by device
// id, and answers one page (?page= from 0, ?size=, 20 unless given) in the shape of a page result.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace StandIn.BackEnd
{
    internal static class Devices
    {
        private class Device
        {
            public Guid TenantId;
            public string DeviceId;
            public string Name;
            public string UserId;
        }

        public static void Map(WebApplication app, State state)
        {
            List<Device> devices = new List<Device>();

            // {deviceId, name, userId}.
            app.MapPost("/v1/device", async context =>
            {
                JObject body = await BackEnd.Body(context);
                lock (state.Gate)
                {
                    State.User user = state.Authenticate(context);
                    string deviceId = Accounts.Required(body, "deviceId");
                    if (devices.Any(d => d.TenantId == user.Tenant.Id && d.DeviceId == deviceId))
                    {
                        throw new Failure(409, "Device '" + deviceId + "' already exists");
                    }
                    devices.Add(new Device
                    {
                        TenantId = user.Tenant.Id,
                        DeviceId = deviceId,
                        Name = (string)body["name"],
                        UserId = (string)body["userId"] ?? user.Id.ToString()
                    });
                }
                await BackEnd.Success(context, "Device added");
            });

            app.MapGet("/v1/device/search", async context =>
            {
                IQueryCollection query = context.Request.Query;
                int page = 0;
                int size = 20;
                if ((!string.IsNullOrEmpty(query["page"]) && !int.TryParse(query["page"], out page))
                    || (!string.IsNullOrEmpty(query["size"]) && !int.TryParse(query["size"], out size))
                    || page < 0 || size < 1)
                {
                    throw new Failure(400, "Page has to be 0 or more and size 1 or more");
                }
                JObject answer;
                lock (state.Gate)
                {
                    Guid tenantId = state.Authenticate(context).Tenant.Id;
                    string deviceId = query["deviceId"];
                    string deviceName = query["deviceName"];
                    string userId = query["userId"];
                    List<Device> found = devices.Where(d => d.TenantId == tenantId
                        && (string.IsNullOrEmpty(deviceId) || d.DeviceId == deviceId)
                        && (string.IsNullOrEmpty(deviceName) || (d.Name != null && d.Name.Contains(deviceName, StringComparison.OrdinalIgnoreCase)))
                        && (string.IsNullOrEmpty(userId) || d.UserId == userId))
                        .OrderBy(d => d.DeviceId, StringComparer.Ordinal).ToList();
                    List<Device> content = found.Skip(page * size).Take(size).ToList();
                    answer = new JObject
                    {
                        ["content"] = new JArray(content.Select(d => new JObject { ["id"] = d.DeviceId, ["name"] = d.Name, ["userId"] = d.UserId })),
                        ["totalElements"] = found.Count,
                        ["totalPages"] = (found.Count + size - 1) / size,
                        ["number"] = page,
                        ["size"] = size
                    };
                }
                await BackEnd.Json(context, answer);
            });

            // ?userId= (optional) has to name the owner.
            app.MapGet("/v1/device/{deviceId}", async context =>
            {
                JObject answer;
                lock (state.Gate)
                {
                    Device device = Find(state, devices, context);
                    answer = new JObject { ["deviceId"] = device.DeviceId, ["name"] = device.Name, ["userId"] = device.UserId };
                }
                await BackEnd.Json(context, answer);
            });

            app.MapDelete("/v1/device/{deviceId}", async context =>
            {
                lock (state.Gate)
                {
                    devices.Remove(Find(state, devices, context));
                }
                await BackEnd.Success(context, "Device removed");
            });
        }

        /// <summary>The device of the path in the caller's tenant (owned by ?userId= if given); 404 if none.</summary>
        private static Device Find(State state, List<Device> devices, HttpContext context)
        {
            Guid tenantId = state.Authenticate(context).Tenant.Id;
            string deviceId = (string)context.Request.RouteValues["deviceId"];
            string userId = context.Request.Query["userId"];
            Device device = devices.FirstOrDefault(d => d.TenantId == tenantId && d.DeviceId == deviceId
                && (string.IsNullOrEmpty(userId) || d.UserId == userId));
            if (device == null)
            {
                throw new Failure(404, "Unknown device '" + deviceId + "'");
            }
            return device;
        }
    }
}
