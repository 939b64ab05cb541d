// Stand-in for the launcher's back-end, which is not available: it answers the version check
// (POST /version) and serves a package repository folder read-only (GET /packages/...), on
// 127.0.0.1 only. Meant for local runs and tests, not for production.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Jalmemex.AdvancedPackageManager.Model;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Version = Jalmemex.AdvancedPackageManager.Model.Version;

namespace StandIn
{
    /// <summary>
    /// A running stand-in server. Start one with <see cref="Start(string, int)"/>; Dispose or Stop
    /// shuts it down.
    /// </summary>
    public sealed class Server : IDisposable
    {
        private const string CatalogFileName = "packages.json";

        private readonly WebApplication app;
        private int stopped;

        private Server(WebApplication app, string repositoryFolder, int port)
        {
            this.app = app;
            RepositoryFolder = repositoryFolder;
            Port = port;
        }

        /// <summary>The sample repository shipped next to the binary.</summary>
        public static string DefaultRepositoryFolder
        {
            get { return Path.Combine(AppContext.BaseDirectory, "repository"); }
        }

        public string RepositoryFolder { get; }

        public int Port { get; }

        /// <summary>For example "http://127.0.0.1:5080" (no trailing slash).</summary>
        public string BaseUrl
        {
            get { return "http://127.0.0.1:" + Port; }
        }

        /// <summary>The launcher's version URL.</summary>
        public string VersionUrl
        {
            get { return BaseUrl + "/version"; }
        }

        /// <summary>Remote repository location for the package manager (no trailing slash).</summary>
        public string RepositoryUrl
        {
            get { return BaseUrl + "/packages"; }
        }

        /// <summary>
        /// Starts a server on 127.0.0.1:<paramref name="port"/> (0 = any free port) serving
        /// <paramref name="repositoryFolder"/>; returns once it accepts connections.
        /// </summary>
        public static Server Start(string repositoryFolder, int port)
        {
            return Start(repositoryFolder, port, false);
        }

        internal static Server Start(string repositoryFolder, int port, bool handleConsoleSignals)
        {
            string folder = Path.GetFullPath(repositoryFolder ?? DefaultRepositoryFolder);
            if (!Directory.Exists(folder))
            {
                throw new DirectoryNotFoundException("Repository folder '" + folder + "' does not exist");
            }

            WebApplicationBuilder builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions { ContentRootPath = folder });
            builder.WebHost.UseKestrelCore();
            builder.WebHost.ConfigureKestrel(options => options.Listen(IPAddress.Loopback, port));
            if (!handleConsoleSignals)
            {
                // In-process use: leave Ctrl+C and SIGTERM to the host process.
                builder.Services.AddSingleton<IHostLifetime, NoLifetime>();
            }

            WebApplication app = builder.Build();
            app.Use(LogRequestAsync);
            app.Run(context => HandleAsync(context, folder));
            app.StartAsync().GetAwaiter().GetResult();

            string address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            return new Server(app, folder, new Uri(address).Port);
        }

        /// <summary>Blocks until the server stops (Ctrl+C or SIGTERM when started from Program).</summary>
        public void WaitForShutdown()
        {
            app.WaitForShutdown();
        }

        public void Stop()
        {
            if (Interlocked.Exchange(ref stopped, 1) == 0)
            {
                app.StopAsync().GetAwaiter().GetResult();
                app.DisposeAsync().AsTask().GetAwaiter().GetResult();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private static async Task LogRequestAsync(HttpContext context, Func<Task> next)
        {
            Stopwatch watch = Stopwatch.StartNew();
            try
            {
                await next();
            }
            finally
            {
                HttpRequest request = context.Request;
                Console.WriteLine("{0:yyyy-MM-ddTHH:mm:ss.fffZ} {1} {2} {3}{4} -> {5} {6}B {7}ms",
                    DateTime.UtcNow, context.Connection.RemoteIpAddress, request.Method, request.Path, request.QueryString,
                    context.Response.StatusCode, context.Response.ContentLength?.ToString() ?? "?", watch.ElapsedMilliseconds);
            }
        }

        private static async Task HandleAsync(HttpContext context, string folder)
        {
            string path = context.Request.Path.Value ?? "";
            try
            {
                if (path == "/version" && HttpMethods.IsPost(context.Request.Method))
                {
                    await HandleVersionAsync(context, folder);
                }
                else if (path.StartsWith("/packages/", StringComparison.Ordinal) && HttpMethods.IsGet(context.Request.Method))
                {
                    await HandleFileAsync(context, folder, path.Substring("/packages/".Length));
                }
                else
                {
                    await WriteErrorAsync(context, 404, "No resource at '" + context.Request.Method + " " + path + "'");
                }
            }
            catch (Exception exception)
            {
                if (!context.Response.HasStarted)
                {
                    context.Response.Clear();
                    await WriteErrorAsync(context, 500, exception.GetType().Name + ": " + exception.Message);
                }
            }
        }

        private static async Task HandleVersionAsync(HttpContext context, string folder)
        {
            string name;
            using (StreamReader reader = new StreamReader(context.Request.Body, Encoding.UTF8))
            {
                try
                {
                    name = (string)JObject.Parse(await reader.ReadToEndAsync())["name"];
                }
                catch (Exception exception) when (exception is JsonException || exception is ArgumentException)
                {
                    await WriteErrorAsync(context, 400, "Body is not a JSON object with a string 'name': " + exception.Message);
                    return;
                }
            }

            Version highest = null;
            foreach (Package package in ReadCatalog(folder))
            {
                if (package.Name == name && (highest == null || package.Version.GreaterThan(highest)))
                {
                    highest = package.Version;
                }
            }

            JObject result = highest != null
                ? new JObject { ["success"] = true, ["message"] = highest.ToStringShortFormat() }
                : new JObject { ["success"] = false, ["message"] = "Unknown package '" + name + "'" };
            await WriteJsonAsync(context, 200, result);
        }

        private static List<Package> ReadCatalog(string folder)
        {
            string catalog = Path.Combine(folder, CatalogFileName);
            if (!File.Exists(catalog))
            {
                return new List<Package>();
            }
            return JsonConvert.DeserializeObject<List<Package>>(File.ReadAllText(catalog));
        }

        private static async Task HandleFileAsync(HttpContext context, string folder, string fileName)
        {
            FileInfo file = new FileInfo(Path.Combine(folder, fileName));
            if (!file.Exists)
            {
                await WriteErrorAsync(context, 404, "No file '" + fileName + "' in the repository");
                return;
            }

            context.Response.StatusCode = 200;
            context.Response.ContentType = fileName.EndsWith(".zip", StringComparison.Ordinal) ? "application/zip" : "application/json; charset=utf-8";
            context.Response.ContentLength = file.Length;
            await context.Response.SendFileAsync(file.FullName);
        }

        private static Task WriteErrorAsync(HttpContext context, int status, string message)
        {
            JObject error = new JObject
            {
                ["status"] = status,
                ["error"] = ReasonPhrases.GetReasonPhrase(status),
                ["message"] = message,
                ["path"] = context.Request.Path.Value ?? "",
            };
            return WriteJsonAsync(context, status, error);
        }

        private static async Task WriteJsonAsync(HttpContext context, int status, JObject json)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(json.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength = bytes.Length;
            await context.Response.Body.WriteAsync(bytes, 0, bytes.Length);
        }

        private sealed class NoLifetime : IHostLifetime
        {
            public Task WaitForStartAsync(CancellationToken cancellationToken)
            {
                return Task.CompletedTask;
            }

            public Task StopAsync(CancellationToken cancellationToken)
            {
                return Task.CompletedTask;
            }
        }
    }
}
