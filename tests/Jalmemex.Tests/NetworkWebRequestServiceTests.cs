/*
 * These tests call the network request service's POST, typed GET and raw GET against a local
 * Server on the default repository folder. They check the decoded results and that HTTP errors
 * reach the error handler with status and path. The service answers through callbacks, so Await
 * turns each call into a blocking result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Jalmemex.Service.Web.V1;
using Newtonsoft.Json.Linq;
using PrileNia.BlueCloud.Client.Model;
using StandIn;
using Xunit;

namespace Jalmemex.Tests
{
    public class NetworkWebRequestServiceTests
    {
        /// <summary>
        /// Whichever handler fires first stores its value and sets the event; the other half of the
        /// tuple stays default, so a success gives a null error.
        /// </summary>
        private static (T result, ErrorResult error) Await<T>(Action<ResultHandler<T>, ErrorHandler> call)
        {
            T result = default(T);
            ErrorResult error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                call((sender, r) => { result = r; done.Set(); }, (sender, e) => { error = e; done.Set(); });
                // The 30-second bound turns a call that never answers into a failed test instead
                // of a hang.
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)), "no handler was called");
            }
            return (result, error);
        }

        [Fact]
        public void PostsAndGetsAgainstTheServer()
        {
            NetworkWebRequestService service = new NetworkWebRequestService();
            using (Server server = Server.Start(Server.DefaultRepositoryFolder, 0))
            {
                // Posting name demo-app returns the latest version, 1.1.0, as the message of a
                // successful result.
                DefaultResult version = Await<DefaultResult>((r, e) => service.PostWebRequest(new Uri(server.VersionUrl),
                    new Dictionary<object, object> { { "name", "demo-app" } }, r, e)).result;
                Assert.True(version.Success);
                Assert.Equal("1.1.0", version.Message);

                JArray catalog = Await<JArray>((r, e) => service.GetWebRequest(new Uri(server.RepositoryUrl + "/packages.json"), r, e)).result;
                // The default repository's catalog has three entries.
                Assert.Equal(3, catalog.Count);

                string zip = "demo-app_1.0.0_windows-amd64.zip";
                BodyResult raw = Await<BodyResult>((r, e) => service.GetWebRequestRaw(new Uri(server.RepositoryUrl + "/" + zip), r, e)).result;
                // The raw body must equal the archive's bytes on disk, with nothing decoded or
                // altered.
                Assert.Equal(File.ReadAllBytes(Path.Combine(Server.DefaultRepositoryFolder, zip)), raw.Content);
            }
        }

        [Fact]
        public void ErrorsReachTheErrorHandler()
        {
            NetworkWebRequestService service = new NetworkWebRequestService();
            using (Server server = Server.Start(Server.DefaultRepositoryFolder, 0))
            {
                // A missing file gives 404, and Path is the server-side path under /packages
                // rather than the full URL.
                ErrorResult typed = Await<JArray>((r, e) => service.GetWebRequest(new Uri(server.RepositoryUrl + "/missing.zip"), r, e)).error;
                Assert.Equal(404, typed.Status);
                Assert.Equal("/packages/missing.zip", typed.Path);

                // The raw request reports the same 404 through its own error handler.
                ErrorResult raw = Await<BodyResult>((r, e) => service.GetWebRequestRaw(new Uri(server.RepositoryUrl + "/missing.zip"), r, e)).error;
                Assert.Equal(404, raw.Status);
            }
        }
    }
}
