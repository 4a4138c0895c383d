// Start of the DocsCloud server replacement (see Server.cs):
//   mono DocsServer.exe http://+:80/ <storage folder> [client version]   (as root; see the README)
using System;
using System.Threading;

namespace DocsServer
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: DocsServer.exe <listen prefix> <storage folder> [client version]");
                return 2;
            }
            Server server = new Server(args[0], args[1], args.Length > 2 ? args[2] : "1.0.2");
            server.Start();
            Console.WriteLine("DocsServer listening on " + args[0] + ", storage " + args[1]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
