/*
 * Exercises the package manager through its adapter and a few of its parts directly: listing,
 * installing and uninstalling packages from a temporary file or HTTP repository, running manifest
 * commands and rolling back after a failure, looking up versions, keeping repository writes inside
 * their folder, and resolving properties. Each package test opens a fresh TestPackages home, adds
 * zipped packages with install and uninstall command lists, and then drives the adapter through
 * the List, Install and Uninstall helpers. These helpers block on the adapter's result and error
 * callbacks through TestPackages.Await. Several tests set process environment variables, which is
 * why the assembly turns off parallel test runs.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Jalmemex.AdvancedPackageManager;
using Jalmemex.AdvancedPackageManager.Client.Model;
using Jalmemex.AdvancedPackageManager.Client.Model.AdvancedPackageManager;
using Jalmemex.AdvancedPackageManager.PropertyManagement;
using Jalmemex.AdvancedPackageManager.RepositoryManagement;
using Jalmemex.AdvancedPackageManager.RepositoryManagement.Impl;
using Jalmemex.AdvancedPackageManager.Utilities.Collections;
using Newtonsoft.Json;
using Xunit;
using Package = Jalmemex.AdvancedPackageManager.Model.Package;
using Version = Jalmemex.AdvancedPackageManager.Model.Version;

namespace Jalmemex.Tests
{
    public class PackageManagerTests
    {
        /// <summary>
        /// Install command list that unpacks the zip's files directory into
        /// installDirectory/name/version. The ${...} placeholders are left for the package manager
        /// to resolve, so demo 1.0.0 ends up under apps/demo/1.0.0, the same path that
        /// TestPackages.Installed computes.
        /// </summary>
        private const string Extract = "[{Name:'ExtractDirectory',Properties:{directory:'files',location:'${installDirectory}/${package.name}/${package.version}'}}]";
        /// <summary>
        /// Uninstall counterpart that removes the same version folder; the first test checks that
        /// the folder is gone afterwards.
        /// </summary>
        private const string Delete = "[{Name:'DeleteDirectory',Properties:{location:'${installDirectory}/${package.name}/${package.version}'}}]";
        /// <summary>
        /// Payload with one file at files/run.sh, which is the path the catalog's executable
        /// attribute points to once its placeholders resolve.
        /// </summary>
        private static readonly Dictionary<string, string> RunScript = new Dictionary<string, string> { { "files/run.sh", "#!/bin/sh\n" } };

        /// <summary>
        /// Builds adapter options for the given repository type, FILE unless stated; every call
        /// gets a new Options object with install-as-user turned on.
        /// </summary>
        private static Options Options(AdvancedPackageManagerFacadeConfig.RepositoryType repository = AdvancedPackageManagerFacadeConfig.RepositoryType.FILE)
        {
            return Jalmemex.AdvancedPackageManager.Client.Model.AdvancedPackageManager.Options.NewOptions().WithRepositoryType(repository).WithInstallAsUser(true).Build();
        }

        /// <summary>
        /// Lists the catalog through the adapter and fails the test if the error handler ran. A
        /// null filter picks the overload without a filter argument, because passing null as the
        /// filter makes the call fail, as the second test shows.
        /// </summary>
        private static List<ListPackagesResult.PackageItem> List(string filter = null)
        {
            ListPackagesParameters parameters = ListPackagesParameters.NewListPackagesParameters().WithOptions(Options()).Build();
            var (result, error) = TestPackages.Await<ListPackagesResult>((r, e) =>
            {
                if (filter == null) AdvancedPackageManagerAdapter.ListPackages(parameters, r, e);
                else AdvancedPackageManagerAdapter.ListPackages(parameters, r, e, filter);
            });
            Assert.Null(error);
            return result.Items;
        }

        /// <summary>
        /// Installs one package version and returns only the error, which is null on success, so
        /// callers can either assert null or read Message.
        /// </summary>
        private static ErrorResult Install(string name, string version)
        {
            return TestPackages.Await<InstallPackageResult>((r, e) => AdvancedPackageManagerAdapter.InstallPackage(
                InstallPackageParameters.NewInstallPackageParameters().WithName(name).WithVersion(version).WithOptions(Options()).Build(), r, e)).error;
        }

        /// <summary>
        /// Mirror of Install: returns null when the uninstall succeeded, otherwise the ErrorResult
        /// from the error handler.
        /// </summary>
        private static ErrorResult Uninstall(string name, string version)
        {
            return TestPackages.Await<UninstallPackageResult>((r, e) => AdvancedPackageManagerAdapter.UninstallPackage(
                UninstallPackageParameters.NewUninstallPackageParameters().WithName(name).WithVersion(version).WithOptions(Options()).Build(), r, e)).error;
        }

        [Fact]
        public void ListsInstallsAndUninstallsThroughTheAdapter()
        {
            using (TestPackages packages = new TestPackages())
            {
                packages.Add("demo", "1.0.0", Extract, Delete, RunScript);
                packages.Add("other-tool", "2.0.0", "[]", "[]");

                List<ListPackagesResult.PackageItem> all = List();
                // Names come back as demo then other-tool, which is both the order they were added
                // and alphabetical order.
                Assert.Equal(new[] { "demo", "other-tool" }, all.Select(item => item.Package.Name));
                Assert.All(all, item => Assert.Equal(InstallationStatus.UNINSTALLED, item.InstallationStatus));
                // The executable attribute is already resolved before install, to
                // Home/apps/demo/1.0.0/files/run.sh, because Installed prefixes Home/apps.
                Assert.Equal(packages.Installed("demo/1.0.0/files/run.sh"), all[0].Package.ResolvedAttributes["executable"]);
                // The filter "tool" matches only other-tool, so a filter is not required to match
                // the whole name.
                Assert.Equal("other-tool", Assert.Single(List("tool")).Package.Name);

                Assert.Null(Install("demo", "1.0.0"));
                Assert.True(File.Exists(packages.Installed("demo/1.0.0/files/run.sh")));
                Assert.Equal(InstallationStatus.INSTALLED, List("demo")[0].InstallationStatus);
                // Installing the same version a second time is refused with an error instead of
                // being redone.
                Assert.Contains("already installed", Install("demo", "1.0.0").Message);

                Assert.Null(Uninstall("demo", "1.0.0"));
                Assert.False(Directory.Exists(packages.Installed("demo/1.0.0")));
                Assert.Equal(InstallationStatus.UNINSTALLED, List("demo")[0].InstallationStatus);
                // A second uninstall fails too, and its message reports that the package is not
                // installed.
                Assert.Contains("not installed", Uninstall("demo", "1.0.0").Message);
            }
        }

        [Fact]
        public void ListingNeedsNoOptionsAndAFailingCallReachesTheErrorHandler()
        {
            using (TestPackages packages = new TestPackages())
            {
                packages.Add("demo", "1.0.0", "[]", "[]");
                // These parameters carry no options at all, yet the listing still reads the home
                // that TestPackages set up.
                ListPackagesParameters parameters = ListPackagesParameters.NewListPackagesParameters().Build();

                var (result, error) = TestPackages.Await<ListPackagesResult>((r, e) => AdvancedPackageManagerAdapter.ListPackages(parameters, r, e));
                Assert.Null(error);
                Assert.Equal("demo", Assert.Single(result.Items).Package.Name);
                // A null name filter throws in the result callback.
                Assert.NotNull(TestPackages.Await<ListPackagesResult>((r, e) => AdvancedPackageManagerAdapter.ListPackages(parameters, r, e, null)).error);
            }
        }

        [Fact]
        public void InstallsOverHttpWithProgress()
        {
            using (TestPackages packages = new TestPackages())
            using (StandIn.Server server = StandIn.Server.Start(packages.Repository, 0))
            {
                // Publishes the started server's address in JALMEMEX_SERVER before the HTTP
                // install runs; the server serves the Repository folder.
                System.Environment.SetEnvironmentVariable("JALMEMEX_SERVER", server.BaseUrl);
                // The payload is the Base64 text of 300000 random bytes, which is 400000
                // characters. Random data barely compresses, so the zip stays large enough for the
                // download to report progress more than once.
                packages.Add("demo", "1.0.0", Extract, Delete, new Dictionary<string, string> { { "files/run.sh", System.Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(300000)) } });
                List<double> progress = new List<double>();
                // A leftover one-megabyte file of zeros sits where the download is written. The
                // final assertion checks that it was replaced exactly by the repository zip and
                // not kept or appended to.
                string download = Path.Combine(packages.Home, "download", "demo_1.0.0_windows-amd64.zip");
                Directory.CreateDirectory(Path.GetDirectoryName(download));
                File.WriteAllBytes(download, new byte[1000000]);

                // Version.LATEST resolves to 1.0.0, the only version. The progress handler may run
                // on another thread, hence the lock around the list.
                var (result, error) = TestPackages.Await<InstallPackageResult>((r, e) => AdvancedPackageManagerAdapter.InstallPackage(
                    InstallPackageParameters.NewInstallPackageParameters().WithName("demo").WithVersion(Version.LATEST)
                        .WithOptions(Options(AdvancedPackageManagerFacadeConfig.RepositoryType.HTTP)).Build(),
                    r, e, (sender, p) => { lock (progress) progress.Add(p.Value); }));

                Assert.Null(error);
                Assert.Equal("1.0.0", result.Package.Version);
                // There must be at least two progress reports, and the last one must be exactly
                // 1.0 for a completed download.
                Assert.True(progress.Count > 1);
                Assert.Equal(1.0, progress.Last());
                Assert.True(File.Exists(packages.Installed("demo/1.0.0/files/run.sh")));
                Assert.Equal(File.ReadAllBytes(Path.Combine(packages.Repository, "demo_1.0.0_windows-amd64.zip")), File.ReadAllBytes(download));
            }
        }

        [Fact]
        public void TheLocalRepositoryKeepsPackagesInsideItsFolder()
        {
            using (TestPackages packages = new TestPackages())
            {
                string download = Path.Combine(packages.Home, "download");
                Directory.CreateDirectory(Path.Combine(download, "sub"));
                // The zip written here is exactly what
                // download/sub/../outside_1.0.0_windows-amd64.zip names, so the traversing path
                // resolves to a file that really exists.
                File.WriteAllText(Path.Combine(download, "outside_1.0.0_windows-amd64.zip"), "zip");
                FileRepository repository = new FileRepository(RepositoryConfiguration.NewRepositoryConfiguration()
                    .WithLocation("file://" + Path.Combine(packages.Home, "repository")).Build());
                // The repository lives at Home/repository, so a target of
                // name_version_platform.zip built from this name would resolve to
                // Home/outside_1.0.0_windows-amd64.zip, the file checked below.
                Package package = JsonConvert.DeserializeObject<Package>("{Name:'../outside',Version:'1.0.0',Platform:'windows-amd64'}");

                Assert.Throws<RepositoryException>(() => repository.PutPackage(package, Path.Combine(download, "sub")));
                Assert.False(File.Exists(Path.Combine(packages.Home, "outside_1.0.0_windows-amd64.zip")));
            }
        }

        [Fact]
        public void NamedValuesConvertWithoutTheUnnamedOnes()
        {
            // One entry has a null key, and the key "a" holds two values.
            NameValueCollection query = new NameValueCollection { { null, "flag" }, { "a", "1" }, { "a", "2" } };

            // The null-keyed entry is dropped, and the two values under "a" are joined with a
            // comma as "1,2".
            Assert.Equal(new Dictionary<string, string> { { "a", "1,2" } }, query.ToDictionary());
        }

        [Fact]
        public void ManifestsRunEveryCommand()
        {
            using (TestPackages packages = new TestPackages())
            {
                // User plugin root under Home. The three App folders give DetectApplicationVersion
                // and DetectPluginFolder something to find.
                string plugins = Path.Combine(packages.Home, "plugins", "user");
                Directory.CreateDirectory(Path.Combine(plugins, "App 2021"));
                Directory.CreateDirectory(Path.Combine(plugins, "App 2022"));
                Directory.CreateDirectory(Path.Combine(plugins, "App 2023"));
                // Read through ${env.JALMEMEX_TEST_VALUE} after GetEnvironmentVariables runs; the
                // directory plugin/from-env proves that the value resolved.
                System.Environment.SetEnvironmentVariable("JALMEMEX_TEST_VALUE", "from-env");
                string target = "${installDirectory}/${package.name}";
                // The whitelist 2021,2022 limits ForEach to two versions, so plugin.dll goes to
                // App 2021 and App 2022 but not to App 2023. DetectPluginFolder picks App 2023 and
                // appends /Latest, and the last CreateDirectory creates it. The quadruple
                // backslashes are C# and JSON escaping that leave the regex App (\d+).
                packages.Add("plugin", "1.0.0",
                    "[{Name:'GetEnvironmentVariables'},"
                    + "{Name:'CreateDirectory',Properties:{location:'" + target + "/${env.JALMEMEX_TEST_VALUE}'}},"
                    + "{Name:'ExtractFile',Properties:{fileName:'readme.txt',location:'" + target + "'}},"
                    + "{Name:'ExtractDirectory',Properties:{directory:'files',location:'" + target + "'}},"
                    + "{Name:'DetectApplicationVersion',Properties:{userBasePluginDir:'${userBasePluginDir}',versionOverrideProperty:'appVersionOverride',"
                    + "versionWhitelist:'2021,2022',pluginFolderPattern:'App (\\\\d+)',applicationVersionsResultProperty:'appVersions'}},"
                    + "{Name:'ForEach',Properties:{collectionProperty:'appVersions',elementProperty:'appVersion'},Commands:["
                    + "{Name:'GetPluginFolder',Properties:{userBasePluginDir:'${userBasePluginDir}',versionProperty:'appVersion',pluginFolderPattern:'App (\\\\d+)',pluginFolderResultProperty:'pluginFolder'}},"
                    + "{Name:'ExtractFile',Properties:{fileName:'plugin.dll',location:'${pluginFolder}'}}]},"
                    + "{Name:'DetectPluginFolder',Properties:{userBasePluginDir:'${userBasePluginDir}',versionOverrideProperty:'pluginOverride',"
                    + "detectPluginFolderPattern:'App (\\\\d+)',postFixPluginDir:'/Latest',detectPluginFolderResultProperty:'latestPluginFolder'}},"
                    + "{Name:'CreateDirectory',Properties:{location:'${latestPluginFolder}'}}]",
                    "[{Name:'DeleteFile',Properties:{location:'" + target + "/readme.txt'}},"
                    + "{Name:'DeleteFile',Properties:{location:'${userBasePluginDir}/App 2021/plugin.dll'}},"
                    + "{Name:'DeleteDirectory',Properties:{location:'" + target + "/files'}}]",
                    new Dictionary<string, string> { { "readme.txt", "r" }, { "plugin.dll", "p" }, { "files/a.txt", "a" }, { "files/sub/b.txt", "b" } });

                Assert.Null(Install("plugin", "1.0.0"));
                Assert.True(Directory.Exists(packages.Installed("plugin/from-env")));
                Assert.True(File.Exists(packages.Installed("plugin/readme.txt")));
                Assert.True(File.Exists(packages.Installed("plugin/files/sub/b.txt")));
                Assert.True(File.Exists(Path.Combine(plugins, "App 2021", "plugin.dll")));
                Assert.True(File.Exists(Path.Combine(plugins, "App 2022", "plugin.dll")));
                Assert.False(File.Exists(Path.Combine(plugins, "App 2023", "plugin.dll")));
                // Plain string concatenation of "/Latest" matches how postFixPluginDir is appended
                // to the detected folder.
                Assert.True(Directory.Exists(Path.Combine(plugins, "App 2023") + "/Latest"));

                // The uninstall list removes readme.txt, the App 2021 dll and the files folder
                // only, so the App 2022 dll and from-env are not checked afterwards.
                Assert.Null(Uninstall("plugin", "1.0.0"));
                Assert.False(File.Exists(packages.Installed("plugin/readme.txt")));
                Assert.False(File.Exists(Path.Combine(plugins, "App 2021", "plugin.dll")));
                Assert.False(Directory.Exists(packages.Installed("plugin/files")));
            }
        }

        [Theory]
        [InlineData("[{Name:'DetectPlatform'}]", "Platform not supported")]
        [InlineData("[{Name:'Unknown'}]", "Command with name 'Unknown' not supported")]
        [InlineData("[{Name:'ExtractFile',Properties:{fileName:'missing.txt',location:'${installDirectory}'}}]", "File name 'missing.txt' not found in zip")]
        [InlineData("[{Name:'CreateDirectory',Properties:{}}]", "requires property 'location'")]
        public void AFailingInstallReportsItsErrorAndIsRolledBack(string installCommands, string message)
        {
            using (TestPackages packages = new TestPackages())
            {
                packages.Add("broken", "1.0.0", installCommands, Delete);

                Assert.Contains(message, Install("broken", "1.0.0").Message);
                // After the failure the single package still lists as UNINSTALLED.
                Assert.Equal(InstallationStatus.UNINSTALLED, Assert.Single(List()).InstallationStatus);
            }
        }

        [Fact]
        public void VersionsAreLookedUpExactlyOrAsLatest()
        {
            using (TestPackages packages = new TestPackages())
            {
                // 1.9.3-45 against 1.10.0: comparing the components as numbers makes 1.10.0 the
                // latest, although "1.10.0" sorts lower as text.
                packages.Add("demo", "1.9.3-45", Extract, Delete, RunScript);
                packages.Add("demo", "1.10.0", Extract, Delete, RunScript);

                // An exact version that is not in the catalog fails instead of falling back to
                // another version.
                Assert.Contains("with version '2.0.0' not found", Install("demo", "2.0.0").Message);
                Assert.Null(Install("demo", Version.LATEST));
                Assert.True(Directory.Exists(packages.Installed("demo/1.10.0")));
                // The older version installs next to 1.10.0, and the listing still shows one entry
                // for each catalog version, two in all.
                Assert.Null(Install("demo", "1.9.3-45"));
                Assert.Equal(2, List().Count);
            }
        }

        [Fact]
        public void VersionsParseAndCompare()
        {
            Version full = Version.FromStringShortFormat("1.2.3-45-beta");
            Assert.Equal("1.2.3-45-beta", full.ToStringShortFormat());
            // A leading zero is lost on the round trip because "01" parses as 1.
            Assert.Equal("1.2.3", Version.FromStringShortFormat("01.2.3").ToStringShortFormat());
            // Components compare as numbers: 10 is greater than 9.
            Assert.True(Version.FromStringShortFormat("1.10.0").GreaterThan(Version.FromStringShortFormat("1.9.3")));
            // The number after the first dash also counts: 46 is greater than 45.
            Assert.True(Version.FromStringShortFormat("1.2.3-46").GreaterThan(full));
            // Text after the second dash does not take part in CompareTo, so -rc and -beta compare
            // equal.
            Assert.Equal(0, Version.FromStringShortFormat("1.2.3-45-rc").CompareTo(full));
        }

        [Fact]
        public void PropertiesResolveNestedReferences()
        {
            PropertyManager properties = new PropertyManager();
            properties.AddProperties(new Dictionary<string, string> { { "root", "/r" }, { "dir", "${root}/d" }, { "loop", "${loop}" }, { "flag", "true" } });

            // ${dir} expands to ${root}/d, which expands to /r/d, giving /r/d/x.
            Assert.Equal("/r/d/x", properties.ResolvePropertyValue<string>("${dir}/x"));
            Assert.True(properties.GetProperty<bool>("flag"));
            // A property that refers to itself comes back unexpanded, without recursing forever.
            Assert.Equal("${loop}", properties.GetProperty<string>("loop"));
            // A reference to a name that is not defined throws KeyNotFoundException.
            Assert.Throws<KeyNotFoundException>(() => properties.ResolvePropertyValue<string>("${missing}"));
            // Adding a key that already exists throws ArgumentException, so an existing value
            // cannot be overwritten this way.
            Assert.Throws<System.ArgumentException>(() => properties.AddProperties(new Dictionary<string, string> { { "root", "/other" } }));
        }
    }
}
