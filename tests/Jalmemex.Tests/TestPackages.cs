/*
 * Builds the temporary environment that the package manager tests run in: a unique home folder
 * with a "remote" repository, environment variables pointing at both, and a catalog plus one zip
 * per added package. Await turns the adapter's result and error callback pair into a blocking
 * call, and Dispose deletes the whole home. Test parallelization is switched off for the assembly
 * because each instance sets process-wide environment variables and context.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;
using Jalmemex.AdvancedPackageManager;
using Jalmemex.AdvancedPackageManager.Client.Model;
using Jalmemex.AdvancedPackageManager.PackageManagement;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jalmemex.Tests
{
    /// <summary>
    /// A fresh home (local repository, downloads, installs) and remote file repository, named to
    /// the package manager config through JALMEMEX_HOME and JALMEMEX_REPOSITORY, and the package
    /// reader bound as Bootstrapper.Awake binds it.
    /// </summary>
    public class TestPackages : IDisposable
    {
        /// <summary>
        /// A GUID in N format keeps each instance's home distinct from all others under the temp
        /// folder.
        /// </summary>
        public readonly string Home = Path.Combine(Path.GetTempPath(), "jalmemex-test-" + Guid.NewGuid().ToString("N"));
        public readonly string Repository;
        /// <summary>
        /// Holds every package added so far; the whole array is rewritten to packages.json on each
        /// Add, so the file always lists all of them.
        /// </summary>
        private readonly JArray catalog = new JArray();

        public TestPackages()
        {
            Repository = Path.Combine(Home, "remote");
            Directory.CreateDirectory(Repository);
            Environment.SetEnvironmentVariable("JALMEMEX_HOME", Home);
            Environment.SetEnvironmentVariable("JALMEMEX_REPOSITORY", Repository);
            AdvancedPackageManagerContext.Initialize();
            StaticPackageReaderFactoryBinder.GetInstance().SetPackageReaderFactory(
                PackageManagementAssembly.GetPackageManagementAssemblyUnity().GetPackageReaderFactory());
        }

        public string Installed(string relativePath)
        {
            // Installs land under Home/apps: Installed("demo/1.0.0") is Home/apps/demo/1.0.0.
            return Path.Combine(Home, "apps", relativePath);
        }

        /// <summary>
        /// Adds a windows-amd64 package to the catalog and writes its zip: the manifest with the
        /// given commands (JSON arrays) and the payload files.
        /// </summary>
        public void Add(string name, string version, string installCommands, string uninstallCommands, Dictionary<string, string> files = null, string tags = "[]")
        {
            // Name, version and tags are spliced into the JSON text unescaped, so they must be
            // plain values, and tags must be a JSON array literal. The executable attribute keeps
            // its ${...} placeholders for the package manager to resolve.
            JObject package = JObject.Parse("{'Name':'" + name + "','Version':'" + version + "','Platform':'windows-amd64','Author':'Tester','Tags':" + tags + ","
                + "'Attributes':{'executable':'${installDirectory}/${package.name}/${package.version}/files/run.sh','size':'2048'}}");
            catalog.Add(package);
            File.WriteAllText(Path.Combine(Repository, "packages.json"), catalog.ToString());

            // The manifest is a copy of the catalog entry with the two command arrays added, and
            // it is stored in the zip as package.json.
            JObject manifest = (JObject)package.DeepClone();
            manifest["InstallCommands"] = JArray.Parse(installCommands);
            manifest["UninstallCommands"] = JArray.Parse(uninstallCommands);
            using (ZipArchive zip = ZipFile.Open(Path.Combine(Repository, name + "_" + version + "_windows-amd64.zip"), ZipArchiveMode.Create))
            {
                using (StreamWriter writer = new StreamWriter(zip.CreateEntry("package.json").Open()))
                {
                    writer.Write(manifest.ToString());
                }
                // With no files given, the zip holds only the manifest.
                foreach (KeyValuePair<string, string> file in files ?? new Dictionary<string, string>())
                {
                    ZipArchiveEntry entry = zip.CreateEntry(file.Key);
                    // Octal 100755 shifted into the upper 16 bits marks the entry as a Unix
                    // regular file with rwxr-xr-x permissions.
                    entry.ExternalAttributes = Convert.ToInt32("100755", 8) << 16;
                    using (StreamWriter writer = new StreamWriter(entry.Open()))
                    {
                        writer.Write(file.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Runs an asynchronous call and waits for its result or error handler.
        /// </summary>
        public static (T result, ErrorResult error) Await<T>(Action<ResultHandler<T>, ErrorHandler> call)
        {
            T result = default(T);
            ErrorResult error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                call((sender, r) => { result = r; done.Set(); }, (sender, e) => { error = e; done.Set(); });
                // Whichever handler runs first sets the event; if neither runs within 30 seconds,
                // the test fails.
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)), "no handler was called");
            }
            return (result, error);
        }

        public void Dispose()
        {
            // Deletes the home recursively, including repository, downloads and installs.
            Directory.Delete(Home, true);
        }
    }
}
