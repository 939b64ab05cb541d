// Stand-in for the BlueCloud back end, command-line entry:
//   dotnet run --project stubs/BackEnd -- [--port 5081]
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
