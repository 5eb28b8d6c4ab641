// Stand-in for the software update server (HTTP), not the real one.
using System;
using System.Threading;

namespace UpdateServer
{
    public static class Program
    {
        // UpdateServer <version offered> [port, default 8090] [product, default FSL1030X]; runs until Enter or until killed.
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !Version.TryParse(args[0], out Version offered))
            {
                Console.Error.WriteLine("usage: UpdateServer <version, e.g. 2.0.0.0> [port] [product]");
                return 1;
            }
            int port = args.Length > 1 ? int.Parse(args[1]) : 8090;
            string product = args.Length > 2 ? args[2] : "FSL1030X";
            using (var server = new UpdateServerHost(product, offered.ToString(), port))
            {
                server.Start();
                Console.WriteLine("Offering " + product + " " + offered + " at " + server.Url + UpdateServerHost.VersionFile + "; Enter stops.");
                if (Console.ReadLine() == null) Thread.Sleep(Timeout.Infinite); // no console: run until killed
            }
            return 0;
        }
    }
}
