// Stand-in for the launcher's back-end, command-line entry:
//   dotnet run --project stubs/Server -- [--port 5080] [--repository <folder>]
// The port defaults to the "Port" setting in appsettings.json (or STANDIN_PORT), the repository
// to the sample folder shipped next to the binary (or STANDIN_REPOSITORY).
using System;
using System.IO;
using Microsoft.Extensions.Configuration;

namespace StandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            IConfiguration settings = new ConfigurationBuilder()
                .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"), optional: true)
                .AddEnvironmentVariables("STANDIN_")
                .AddCommandLine(args)
                .Build();

            int port;
            if (!int.TryParse(settings["port"] ?? "5080", out port) || port < 0 || port > 65535)
            {
                Console.Error.WriteLine("Invalid port '{0}'", settings["port"]);
                return 2;
            }
            string repository = settings["repository"] ?? Server.DefaultRepositoryFolder;

            using (Server server = Server.Start(repository, port, true))
            {
                Console.WriteLine("Stand-in server on {0} (version: POST {1}, repository: {2}) serving {3}; Ctrl+C stops it",
                    server.BaseUrl, server.VersionUrl, server.RepositoryUrl, server.RepositoryFolder);
                server.WaitForShutdown();
            }
            return 0;
        }
    }
}
