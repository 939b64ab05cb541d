// Stand-in for the BlueCloud back end, command-line entry. Start it from the repository root with
//   dotnet run --project stubs/BackEnd -- --port 5081 --https-port 5443 --hub-port 5090 --hub-tls-port 5091 --hub-rudp-port 5092
// (each setting optional; those are the defaults) and point the client's ServiceContext at
// http://127.0.0.1:5081/, or at https://127.0.0.1:5443/ to go through the gateway (BypassOnGateway
// off; the certificate is the hub's self-signed one). --hub-port is the hub's ws+aes port,
// --hub-tls-port its wss port, --hub-rudp-port its rudp+ws+aes (UDP) port. One-time codes and
// device passcodes are written to this console.
using System;
using System.Collections.Generic;

namespace StandIn.BackEnd
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Dictionary<string, int> settings = new Dictionary<string, int>
            {
                ["--port"] = 5081,
                ["--https-port"] = 5443,
                ["--hub-port"] = 5090,
                ["--hub-tls-port"] = 5091,
                ["--hub-rudp-port"] = 5092
            };
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (!settings.ContainsKey(args[i]))
                {
                    Console.Error.WriteLine("Unknown setting '{0}'; known: {1}", args[i], string.Join(", ", settings.Keys));
                    return 2;
                }
                settings[args[i]] = int.Parse(args[i + 1]);
            }
            using (BackEnd backEnd = BackEnd.Start(settings["--port"], settings["--https-port"], settings["--hub-port"], settings["--hub-tls-port"], settings["--hub-rudp-port"]))
            {
                Console.WriteLine("BlueCloud back end stand-in on {0} and {1}, hub on ws+aes port {2}, wss port {3} and rudp+ws+aes port {4}; Ctrl+C stops it",
                    backEnd.BaseUrl, backEnd.HttpsBaseUrl, backEnd.Hub.AesPort, backEnd.Hub.TlsPort, backEnd.Hub.RudpPort);
                backEnd.WaitForShutdown();
            }
            return 0;
        }
    }
}
