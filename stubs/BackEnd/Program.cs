// Stand-in for the BlueCloud back end, command-line entry. Start it from the repository root with
//   dotnet run --project stubs/BackEnd -- --port 5081
// (5081 unless given) and point the client's ServiceContext at http://127.0.0.1:5081/.
// One-time codes and device passcodes are written to this console.
using System;

namespace StandIn.BackEnd
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length == 2 && args[0] == "--port" ? int.Parse(args[1]) : 5081;
            using (BackEnd backEnd = BackEnd.Start(port))
            {
                Console.WriteLine("BlueCloud back end stand-in on {0}; Ctrl+C stops it", backEnd.BaseUrl);
                backEnd.WaitForShutdown();
            }
            return 0;
        }
    }
}
