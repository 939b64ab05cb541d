/*
 * Each test builds a TestPackages and starts a Server on a repository folder with port 0. It then
 * runs the launcher's Program.Main in this process through Run and checks the captured console
 * output for the log lines and prompts that each path through the launcher writes. Run answers
 * prompts by feeding each input line through standard input, so a test's script decides which
 * branch the launcher takes: declining or accepting the launcher update, pressing Tab, or
 * confirming the package update. Environment variables and the console are process-wide, so Run
 * swaps the console in and restores it around each call.
 */
using System;
using System.IO;
using Jalmemex.AdvancedPackageManager;
using Jalmemex.AdvancedPackageManager.Client.Model.AdvancedPackageManager;
using StandIn;
using Xunit;

namespace Jalmemex.Tests
{
    /// <summary>
    /// Runs the launcher scene as the README starts it (examples/Launcher), in this process, with
    /// standard input answering the prompts, against the stand-in server.
    /// </summary>
    public class LauncherTests
    {
        private const string Launcher = "jalmemex-uplink-launcher-windowsamd64";

        private static string Run(Server server, string input, string packageName = "demo-app", string version = "1.0.0.0", string repository = "HTTP", string escapeHatch = "false")
        {
            // Points JALMEMEX_SERVER at this test's server before Main runs, since the port is
            // chosen anew for each server.
            Environment.SetEnvironmentVariable("JALMEMEX_SERVER", server.BaseUrl);
            TextReader stdin = Console.In;
            TextWriter stdout = Console.Out;
            StringWriter output = new StringWriter();
            try
            {
                Console.SetIn(new StringReader(input));
                // A synchronized wrapper serializes writes that may come from several threads into
                // the one StringWriter.
                Console.SetOut(TextWriter.Synchronized(output));
                // Main must return 0 even on the error paths below, which report their errors as
                // log lines rather than through the exit code.
                Assert.Equal(0, Program.Main(new[] { "--versionUrl", server.VersionUrl, "--packageName", packageName,
                    "--selectedRepository", repository, "--version", version, "--enableEscapeHatch", escapeHatch }));
            }
            finally
            {
                // Restored in finally, so a throwing Main or a failed assertion doesn't leave
                // later tests reading the exhausted StringReader or writing into this test's
                // buffer.
                Console.SetIn(stdin);
                Console.SetOut(stdout);
            }
            return output.ToString();
        }

        [Theory]
        [InlineData("1.0.0.0", "Launcher is up-to-date")]
        [InlineData("1.0.0", "Unable to compare versions")]
        public void WithoutALauncherUpdateTheFlowGoesOn(string version, string logged)
        {
            using (TestPackages packages = new TestPackages())
            using (Server server = Server.Start(Server.DefaultRepositoryFolder, 0))
            {
                string output = Run(server, "", "unknown-app", version);

                Assert.Contains(logged, output);
                Assert.DoesNotContain("[prompt]", output);
                Assert.Contains("Checking for package updates...", output);
            }
        }

        [Theory]
        [InlineData("0.9.0.0", "An update is available")]
        [InlineData("1.0.0.1", "A rollback is suggested")]
        public void ALauncherUpdateIsPromptedAndCanBeDeclined(string version, string logged)
        {
            using (TestPackages packages = new TestPackages())
            using (Server server = Server.Start(Server.DefaultRepositoryFolder, 0))
            {
                string output = Run(server, "ConfirmSystemUpdate(false)\n", "unknown-app", version);

                Assert.Contains(logged, output);
                Assert.Contains("[prompt] Launcher update available", output);
                Assert.Contains("Checking for package updates...", output);
            }
        }

        /// <summary>
        /// Accepting logs the download page as an OpenURL line and the launcher quits before it
        /// checks packages.
        /// </summary>
        [Fact]
        public void AcceptingTheLauncherUpdateOpensTheDownloadPageAndQuits()
        {
            using (TestPackages packages = new TestPackages())
            using (Server server = Server.Start(Server.DefaultRepositoryFolder, 0))
            {
                string output = Run(server, "ConfirmSystemUpdate(true)\n", "demo-app", "0.9.0.0");

                Assert.Contains("[OpenURL] https://download.example/download-software/", output);
                Assert.DoesNotContain("Checking for package updates...", output);
            }
        }

        /// <summary>
        /// Both runs use the same server with the escape hatch on: two Tab presses before declining
        /// don't bring up the skip prompt, and three do.
        /// </summary>
        [Fact]
        public void ThreeTabsShowTheSkipButton()
        {
            using (TestPackages packages = new TestPackages())
            using (Server server = Server.Start(Server.DefaultRepositoryFolder, 0))
            {
                string output = Run(server, "Tab\nTab\nConfirmSystemUpdate(false)\n", "unknown-app", "0.9.0.0", escapeHatch: "true");
                Assert.DoesNotContain("Continue without updating?", output);

                output = Run(server, "Tab\nTab\nTab\nConfirmSystemUpdate(false)\n", "unknown-app", "0.9.0.0", escapeHatch: "true");
                Assert.Contains("[prompt] Continue without updating? This is not recommended!", output);
                Assert.Contains("Checking for package updates...", output);
            }
        }

        [Theory]
        [InlineData("FILE")]
        [InlineData("HTTP")]
        public void TheServersVersionIsInstalledOthersRemovedAndItStarts(string repository)
        {
            using (TestPackages packages = new TestPackages())
            using (Server server = Server.Start(Server.DefaultRepositoryFolder, 0))
            {
                // The FILE repository is read from JALMEMEX_REPOSITORY, so it must point at the
                // server's folder before the install below.
                Environment.SetEnvironmentVariable("JALMEMEX_REPOSITORY", Server.DefaultRepositoryFolder);
                // Installs demo-app 1.0.0 beforehand, and a null error proves it succeeded, so the
                // run must replace 1.0.0 with the server's 1.1.0 and remove the old directory.
                Assert.Null(TestPackages.Await<InstallPackageResult>((r, e) => AdvancedPackageManagerAdapter.InstallPackage(
                    InstallPackageParameters.NewInstallPackageParameters().WithName("demo-app").WithVersion("1.0.0")
                        .WithOptions(Options.NewOptions().WithRepositoryType(AdvancedPackageManagerFacadeConfig.RepositoryType.FILE).Build()).Build(), r, e)).error);

                string output = Run(server, "ConfirmPackageUpdate()\n", repository: repository);

                Assert.Contains("Selected package version 1.1.0", output);
                Assert.Contains("[prompt] An update is available (2MB). ConfirmPackageUpdate()", output);
                Assert.Contains("Package is installed", output);
                Assert.Contains("Package (1.0.0) is uninstalled", output);
                Assert.False(Directory.Exists(packages.Installed("Jalmemex/demo-app/1.0.0")));
                Assert.Contains("Shutting down launcher", output);
                // The launcher quits a second after starting the script, which may still be running.
                Assert.True(System.Threading.SpinWait.SpinUntil(() => File.Exists(packages.Installed("Jalmemex/demo-app/1.1.0/files/started.txt")), 10000));
            }
        }

        [Fact]
        public void TheDownloadShowsItsProgressInPercent()
        {
            using (TestPackages packages = new TestPackages())
            using (Server server = Server.Start(packages.Repository, 0))
            {
                // 6,000,000 random bytes become 8,000,000 Base64 characters. Random data
                // compresses poorly, so the archive stays large enough for the download to report
                // progress up to 100%.
                string payload = Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(6000000));
                // The package's install commands extract its files folder into the install
                // directory.
                packages.Add("demo-app", "2.0.0", "[{Name:'ExtractDirectory',Properties:{directory:'files',location:'${installDirectory}'}}]", "[]",
                    new System.Collections.Generic.Dictionary<string, string> { { "files/run.sh", "#!/bin/sh\n" }, { "files/data.txt", payload } });

                string output = Run(server, "ConfirmPackageUpdate()\n");

                Assert.Contains("Download 100%", output);
                Assert.Contains("Installing package...", output);
                Assert.Contains("[feedback] Installing update, please wait...", output);
            }
        }

        [Fact]
        public void AnUnknownPackageShowsTheServersMessage()
        {
            using (TestPackages packages = new TestPackages())
            using (Server server = Server.Start(Server.DefaultRepositoryFolder, 0))
            {
                // With unknown-app the server's own error text reaches the user.
                Assert.Contains("Showing error to user: Unknown package 'unknown-app'", Run(server, "", "unknown-app"));
            }
        }

        [Fact]
        public void AVersionMissingFromTheCatalogIsReported()
        {
            using (TestPackages packages = new TestPackages())
            using (Server server = Server.Start(packages.Repository, 0))
            {
                // The server serves the test's repository, which has demo-app 2.0.0, but the FILE
                // repository points at the default folder, which lacks that version, so the
                // selected version isn't found.
                packages.Add("demo-app", "2.0.0", "[]", "[]");
                Environment.SetEnvironmentVariable("JALMEMEX_REPOSITORY", Server.DefaultRepositoryFolder);

                Assert.Contains("Showing error to user: Requested package cannot be found on the server", Run(server, "", repository: "FILE"));
            }
        }

        [Fact]
        public void AFailingInstallShowsItsMessageAndStartsNothing()
        {
            using (TestPackages packages = new TestPackages())
            using (Server server = Server.Start(packages.Repository, 0))
            {
                // An install command with an unsupported name makes the install fail, and the
                // launcher reports it without launching anything.
                packages.Add("demo-app", "2.0.0", "[{Name:'Unknown'}]", "[]");

                string output = Run(server, "ConfirmPackageUpdate()\n");

                Assert.Contains("Showing error to user: Command with name 'Unknown' not supported", output);
                Assert.DoesNotContain("Launching package...", output);
            }
        }
    }
}
