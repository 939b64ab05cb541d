// Stand-in for the BlueCloud back end: the extended-reality control plane (/v1/xr/service), for a
// signed-in caller (X-TenantControl is accepted and changes nothing). The service registry is
// read at start from services.json next to the program; each endpoint's port is the hub's
// (ws+aes: its AES port, wss: its TLS port, rudp+ws+aes: its UDP port) and its location
// scheme://host:port. Connections and their metrics are the hub's live ones. Secrets posted here
// are handed to the hub by id, and the hub checks access tokens here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using StandIn.Hub;

namespace StandIn.BackEnd
{
    using Hub = StandIn.Hub.Hub;

    internal static class ExtendedReality
    {
        public static void Map(WebApplication app, State state, Hub hub)
        {
            JArray services = (JArray)JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "services.json")))["services"];
            foreach (JObject endpoint in services.SelectMany(s => s["endpoints"]))
            {
                string scheme = (string)endpoint["scheme"];
                int port = scheme == "ws+aes" ? hub.AesPort
                    : scheme == "wss" ? hub.TlsPort
                    : scheme == "rudp+ws+aes" ? hub.RudpPort
                    : throw new InvalidOperationException("services.json: unknown endpoint scheme '" + scheme + "'");
                endpoint["port"] = port;
                endpoint["location"] = scheme + "://" + (string)endpoint["host"] + ":" + port;
            }

            Dictionary<Guid, IDictionary<string, string>> secrets = new Dictionary<Guid, IDictionary<string, string>>();
            hub.Secrets = id =>
            {
                lock (state.Gate)
                {
                    return secrets.TryGetValue(id, out IDictionary<string, string> secret) ? secret : null;
                }
            };
            hub.Authorize = authorization =>
            {
                lock (state.Gate)
                {
                    try
                    {
                        State.User user = state.Authenticate(authorization);
                        return new HubUser(user.Id.ToString(), user.Username, user.Email);
                    }
                    catch (Failure)
                    {
                        return null;
                    }
                }
            };

            // ?instancename=&instancetype= -> {name, location, endpoints} of the service with that instance.
            app.MapGet("/v1/xr/service/discover", async context =>
            {
                string instanceName = context.Request.Query["instancename"];
                string instanceType = context.Request.Query["instancetype"];
                JObject answer;
                lock (state.Gate)
                {
                    state.Authenticate(context);
                    JObject service = (JObject)services.FirstOrDefault(s => s["instances"].Any(i => (string)i["name"] == instanceName && (string)i["type"] == instanceType));
                    if (service == null)
                    {
                        throw new Failure(404, "No service has an instance '" + instanceName + "' of type '" + instanceType + "'");
                    }
                    answer = new JObject { ["name"] = service["name"], ["location"] = service["location"], ["endpoints"] = service["endpoints"].DeepClone() };
                }
                await BackEnd.Json(context, answer);
            });

            // -> {content: [{name, location, status, endpoints}]}
            app.MapGet("/v1/xr/service/search", async context =>
            {
                JObject answer;
                lock (state.Gate)
                {
                    state.Authenticate(context);
                    answer = new JObject
                    {
                        ["content"] = new JArray(services.Select(s => new JObject
                        {
                            ["name"] = s["name"],
                            ["location"] = s["location"],
                            ["status"] = s["status"],
                            ["endpoints"] = s["endpoints"].DeepClone()
                        }))
                    };
                }
                await BackEnd.Json(context, answer);
            });

            // {attributes: {readKey, readNonce, writeKey, writeNonce}} -> {id}
            app.MapPost("/v1/xr/service/secret", async context =>
            {
                JObject body = await BackEnd.Body(context);
                Guid id = Guid.NewGuid();
                lock (state.Gate)
                {
                    state.Authenticate(context);
                    secrets[id] = ((body["attributes"] as JObject) ?? new JObject()).Properties().ToDictionary(p => p.Name, p => (string)p.Value);
                }
                await BackEnd.Json(context, new JObject { ["id"] = id.ToString() });
            });

            // -> {name, location, status, instances: [{tenantId?, name, type, maxNumberOfConnections}], endpoints}
            app.MapGet("/v1/xr/service/{serviceName}", async context =>
            {
                JObject answer;
                lock (state.Gate)
                {
                    state.Authenticate(context);
                    JObject service = Service(services, context);
                    JArray instances = new JArray();
                    foreach (JObject instance in service["instances"])
                    {
                        JObject copy = (JObject)instance.DeepClone();
                        copy.Remove("config");
                        instances.Add(copy);
                    }
                    answer = new JObject
                    {
                        ["name"] = service["name"],
                        ["location"] = service["location"],
                        ["status"] = service["status"],
                        ["instances"] = instances,
                        ["endpoints"] = service["endpoints"].DeepClone()
                    };
                }
                await BackEnd.Json(context, answer);
            });

            // ?selectors= is accepted and ignored. -> {connections: [Connection]}
            app.MapGet("/v1/xr/service/{serviceName}/connections", async context =>
            {
                string serviceName = ServiceName(state, services, context);
                await BackEnd.Json(context, new JObject { ["connections"] = Connections(hub, serviceName, null, null) });
            });

            // -> {connections: [Connection]}
            app.MapGet("/v1/xr/service/{serviceName}/connections/metrics", async context =>
            {
                string serviceName = ServiceName(state, services, context);
                await BackEnd.Json(context, new JObject { ["connections"] = Connections(hub, serviceName, null, null) });
            });

            // ?selectors= is accepted and ignored. -> {tenantId?, name, type, config, connections: [Connection]}
            app.MapGet("/v1/xr/service/{serviceName}/{instanceName}/{instanceType}", async context =>
            {
                JObject answer;
                lock (state.Gate)
                {
                    state.Authenticate(context);
                    answer = (JObject)Instance(services, context).DeepClone();
                    answer.Remove("maxNumberOfConnections");
                }
                answer["connections"] = Connections(hub, (string)context.Request.RouteValues["serviceName"], (string)answer["name"], (string)answer["type"]);
                await BackEnd.Json(context, answer);
            });

            // Removes the instance from the registry and disconnects its connections on the hub.
            app.MapDelete("/v1/xr/service/{serviceName}/{instanceName}/{instanceType}", async context =>
            {
                JObject instance;
                lock (state.Gate)
                {
                    state.Authenticate(context);
                    instance = Instance(services, context);
                    instance.Remove();
                }
                foreach (JObject connection in Connections(hub, (string)context.Request.RouteValues["serviceName"], (string)instance["name"], (string)instance["type"]))
                {
                    hub.Disconnect(Guid.Parse((string)connection["id"]));
                }
                await BackEnd.Success(context, "Instance deleted");
            });

            // Disconnects the connection on the hub.
            app.MapDelete("/v1/xr/service/{serviceName}/{instanceName}/{instanceType}/{connectionId}", async context =>
            {
                JObject instance;
                lock (state.Gate)
                {
                    state.Authenticate(context);
                    instance = Instance(services, context);
                }
                string connectionId = (string)context.Request.RouteValues["connectionId"];
                JToken connection = Connections(hub, (string)context.Request.RouteValues["serviceName"], (string)instance["name"], (string)instance["type"])
                    .FirstOrDefault(c => (string)c["id"] == connectionId);
                if (connection == null || !hub.Disconnect(Guid.Parse(connectionId)))
                {
                    throw new Failure(404, "Unknown connection '" + connectionId + "'");
                }
                await BackEnd.Success(context, "Connection deleted");
            });
        }

        /// <summary>The service named by the path; 404 if none. Call within state.Gate.</summary>
        private static JObject Service(JArray services, HttpContext context)
        {
            string name = (string)context.Request.RouteValues["serviceName"];
            JObject service = (JObject)services.FirstOrDefault(s => (string)s["name"] == name);
            if (service == null)
            {
                throw new Failure(404, "Unknown service '" + name + "'");
            }
            return service;
        }

        /// <summary>The instance of the service named by the path; 404 if none. Call within state.Gate.</summary>
        private static JObject Instance(JArray services, HttpContext context)
        {
            string name = (string)context.Request.RouteValues["instanceName"];
            string type = (string)context.Request.RouteValues["instanceType"];
            JObject instance = (JObject)Service(services, context)["instances"].FirstOrDefault(i => (string)i["name"] == name && (string)i["type"] == type);
            if (instance == null)
            {
                throw new Failure(404, "Unknown instance '" + name + "' of type '" + type + "'");
            }
            return instance;
        }

        /// <summary>Checks the caller and the service of the path; returns its name.</summary>
        private static string ServiceName(State state, JArray services, HttpContext context)
        {
            lock (state.Gate)
            {
                state.Authenticate(context);
                return (string)Service(services, context)["name"];
            }
        }

        /// <summary>
        /// The hub's live connections to the service (and instance, when given), each as
        /// {id, user{id, name, email}, metric{...}} (user null until the hub knows it). The metric
        /// is the client's view: what it read is what the hub sent. The hub does not measure
        /// latency, rates or batching: smoothedLatency is null, avgEventsPerSecond and
        /// eventsBatchingSize 0, and nothing is dropped.
        /// </summary>
        private static JArray Connections(Hub hub, string serviceName, string instanceName, string instanceType)
        {
            return new JArray(hub.Connections
                .Where(c => c.ServiceName == serviceName && (instanceName == null || (c.InstanceName == instanceName && c.InstanceType == instanceType)))
                .Select(c => new JObject
                {
                    ["id"] = c.Id.ToString(),
                    ["user"] = c.User == null ? null : new JObject { ["id"] = c.User.Id, ["name"] = c.User.Name, ["email"] = c.User.Email },
                    ["metric"] = new JObject
                    {
                        ["smoothedLatency"] = null,
                        ["clientClock"] = c.Metric.ClientClock,
                        ["avgEventsPerSecond"] = 0,
                        ["eventsBatchingSize"] = 0,
                        ["totalIncomingEvents"] = c.Metric.EventsOut,
                        ["totalOutgoingEvents"] = c.Metric.EventsIn,
                        ["totalIncomingEventsDropped"] = 0,
                        ["totalOutgoingEventsDropped"] = 0,
                        ["totalBytesRead"] = c.Metric.BytesOut,
                        ["totalBytesWritten"] = c.Metric.BytesIn
                    }
                }));
        }
    }
}
