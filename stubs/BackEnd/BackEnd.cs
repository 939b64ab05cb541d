// Stand-in for the BlueCloud back end, which is not available: the REST paths the client's
// services call, on 127.0.0.1 only, with all state kept in memory. Each area maps its paths in
// its own file (Accounts.cs, ...). It also runs the hub stand-in (StandIn.Hub) and serves the
// same paths over HTTPS with the hub's self-signed certificate, where the gateway to the hub
// listens (Gateway.cs). Meant for local runs and tests, not for production.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn.BackEnd
{
    using Hub = StandIn.Hub.Hub;

    /// <summary>
    /// A running back end stand-in. <see cref="Start"/> returns once it accepts connections;
    /// Dispose stops it.
    /// </summary>
    public sealed class BackEnd : IDisposable
    {
        private readonly WebApplication app;

        private readonly State state;

        private BackEnd(WebApplication app, State state, Hub hub, int port, int httpsPort)
        {
            this.app = app;
            this.state = state;
            Hub = hub;
            Port = port;
            HttpsPort = httpsPort;
        }

        public int Port { get; }

        public int HttpsPort { get; }

        /// <summary>The hub stand-in the XR services name in their endpoints.</summary>
        public Hub Hub { get; }

        /// <summary>For example "http://127.0.0.1:5081/" (the services' paths start at the root).</summary>
        public string BaseUrl
        {
            get { return "http://127.0.0.1:" + Port + "/"; }
        }

        /// <summary>
        /// For example "https://127.0.0.1:5443/": the same paths plus the gateway, with the hub's
        /// self-signed certificate.
        /// </summary>
        public string HttpsBaseUrl
        {
            get { return "https://127.0.0.1:" + HttpsPort + "/"; }
        }

        /// <summary>Port 0 takes any free port (for each of the five; hubRudpPort is UDP).</summary>
        public static BackEnd Start(int port, int httpsPort = 0, int hubPort = 0, int hubTlsPort = 0, int hubRudpPort = 0)
        {
            Hub hub = Hub.Start(hubPort, hubTlsPort, hubRudpPort);
            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(options =>
            {
                options.Listen(IPAddress.Loopback, port);
                options.Listen(IPAddress.Loopback, httpsPort, listen => listen.UseHttps(hub.Certificate));
            });
            WebApplication app = builder.Build();
            app.Use(HandleErrorsAsync);

            State state = new State();
            Accounts.Map(app, state);
            KeyValueStore.Map(app, state);
            Users.Map(app, state);
            Configs.Map(app, state);
            Devices.Map(app, state);
            DeviceAuthorization.Map(app, state);
            Features.Map(app, state);
            Profiles.Map(app, state);
            Tenants.Map(app, state);
            Mail.Map(app, state);
            ExtendedReality.Map(app, state, hub);
            Gateway.Map(app, hub);

            app.StartAsync().GetAwaiter().GetResult();
            Uri[] addresses = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.Select(a => new Uri(a)).ToArray();
            return new BackEnd(app, state, hub,
                addresses.First(a => a.Scheme == "http").Port, addresses.First(a => a.Scheme == "https").Port);
        }

        /// <summary>
        /// The one-time code last issued to the user (by username or e-mail) of the tenant (the
        /// default one unless named), as written to the log; null if none is pending.
        /// </summary>
        public string LastOneTimeCode(string usernameOrEmail, string tenantName = null)
        {
            lock (state.Gate)
            {
                State.Tenant tenant = state.Tenants.FirstOrDefault(t => tenantName == null ? t == state.Tenants[0] : t.Name == tenantName);
                return tenant == null ? null : state.FindUser(tenant, usernameOrEmail)?.Otp;
            }
        }

        /// <summary>The bodies of the mail sent so far (as received), oldest first.</summary>
        public JObject[] SentMail()
        {
            lock (state.Gate)
            {
                return state.SentMail.Select(m => (JObject)m.DeepClone()).ToArray();
            }
        }

        public void WaitForShutdown()
        {
            app.WaitForShutdown();
        }

        public void Dispose()
        {
            // The hub first: it closes its connections, so no gateway request holds up the stop.
            Hub.Dispose();
            app.StopAsync().GetAwaiter().GetResult();
            app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Logs each request in one line and turns a <see cref="Failure"/> into the error body.
        /// </summary>
        private static async Task HandleErrorsAsync(HttpContext context, Func<Task> next)
        {
            try
            {
                await next();
            }
            catch (Failure failure)
            {
                await Error(context, failure.Status, failure.Message);
            }
            catch (JsonException exception)
            {
                await Error(context, 400, exception.Message);
            }
            if (context.Response.StatusCode >= 400 && !context.Response.HasStarted)
            {
                await Error(context, context.Response.StatusCode, "No resource at '" + context.Request.Method + " " + context.Request.Path + "'");
            }
            Console.WriteLine("{0} {1}{2} -> {3}", context.Request.Method, context.Request.Path, context.Request.QueryString, context.Response.StatusCode);
        }

        private static Task Error(HttpContext context, int status, string message)
        {
            return Json(context, new JObject
            {
                ["status"] = status,
                ["error"] = ReasonPhrases(status),
                ["message"] = message,
                ["path"] = context.Request.Path.Value
            }, status);
        }

        private static string ReasonPhrases(int status)
        {
            return Microsoft.AspNetCore.WebUtilities.ReasonPhrases.GetReasonPhrase(status);
        }

        /// <summary>Writes a JSON answer (200 unless told).</summary>
        public static Task Json(HttpContext context, JToken json, int status = 200)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            return context.Response.WriteAsync(json.ToString(Formatting.None), Encoding.UTF8);
        }

        /// <summary>The DefaultResult answer of writes.</summary>
        public static Task Success(HttpContext context, string message)
        {
            return Json(context, new JObject { ["success"] = true, ["message"] = message });
        }

        public static async Task<JObject> Body(HttpContext context)
        {
            using (StreamReader reader = new StreamReader(context.Request.Body, Encoding.UTF8))
            {
                string text = await reader.ReadToEndAsync();
                return text.Length == 0 ? new JObject() : JObject.Parse(text);
            }
        }

        public static async Task<string> Text(HttpContext context)
        {
            using (StreamReader reader = new StreamReader(context.Request.Body, Encoding.UTF8))
            {
                return await reader.ReadToEndAsync();
            }
        }
    }

    /// <summary>
    /// Ends a request with the error body {status, error, message, path}.
    /// </summary>
    public class Failure : Exception
    {
        public Failure(int status, string message) : base(message)
        {
            Status = status;
        }

        public int Status { get; }
    }
}
