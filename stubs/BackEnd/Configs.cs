// Stand-in for the BlueCloud back end: configuration documents (/v1/config), kept per tenant as
// the text given (YAML for the client). An application config is the config named
// "application/<name>": it is written like any other (POST/PUT/DELETE /v1/config/application/<name>,
// its text being JSON) and read, with or without a token, at GET /v1/config/application/<name>
// as {config:"<json text>"}.
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace StandIn.BackEnd
{
    internal static class Configs
    {
        public static void Map(WebApplication app, State state)
        {
            Dictionary<(Guid, string), string> configs = new Dictionary<(Guid, string), string>();

            app.MapGet("/v1/config/application/{name}", async context =>
            {
                string text;
                lock (state.Gate)
                {
                    text = Find(configs, state.TenantOfHeadersOrToken(context), "application/" + context.Request.RouteValues["name"]);
                }
                await BackEnd.Json(context, new JObject { ["config"] = text });
            });

            app.MapGet("/v1/config/{**name}", async context =>
            {
                string text;
                lock (state.Gate)
                {
                    text = Find(configs, state.Authenticate(context).Tenant, Name(context));
                }
                context.Response.ContentType = "application/x-yaml; charset=utf-8";
                await context.Response.WriteAsync(text);
            });

            app.MapPost("/v1/config/{**name}", async context =>
            {
                string text = await BackEnd.Text(context);
                lock (state.Gate)
                {
                    (Guid, string) key = (state.Authenticate(context).Tenant.Id, Name(context));
                    if (configs.ContainsKey(key))
                    {
                        throw new Failure(409, "Config '" + key.Item2 + "' already exists");
                    }
                    configs[key] = text;
                }
                await BackEnd.Success(context, "Config created");
            });

            app.MapPut("/v1/config/{**name}", async context =>
            {
                string text = await BackEnd.Text(context);
                lock (state.Gate)
                {
                    State.Tenant tenant = state.Authenticate(context).Tenant;
                    Find(configs, tenant, Name(context));
                    configs[(tenant.Id, Name(context))] = text;
                }
                await BackEnd.Success(context, "Config updated");
            });

            app.MapDelete("/v1/config/{**name}", async context =>
            {
                lock (state.Gate)
                {
                    State.Tenant tenant = state.Authenticate(context).Tenant;
                    Find(configs, tenant, Name(context));
                    configs.Remove((tenant.Id, Name(context)));
                }
                await BackEnd.Success(context, "Config deleted");
            });
        }

        private static string Name(HttpContext context)
        {
            return (string)context.Request.RouteValues["name"];
        }

        /// <summary>The text of the tenant's config; 404 if none.</summary>
        private static string Find(Dictionary<(Guid, string), string> configs, State.Tenant tenant, string name)
        {
            if (!configs.TryGetValue((tenant.Id, name), out string text))
            {
                throw new Failure(404, "No config '" + name + "'");
            }
            return text;
        }
    }
}
