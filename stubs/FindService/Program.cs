// Stand-in for the hosted EPiServer Find service: console host, `FindService.exe <port>` serves until killed.
using System;
using System.Threading;

namespace FindService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("Usage: FindService.exe <port>");
                return 2;
            }
            using (var server = new FindServer(port))
            {
                server.Start();
                Console.WriteLine("Find service stand-in listening on http://127.0.0.1:" + port + "/");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
