// Stand-in for the laser controller (a device on TCP), not the real firmware: starts two lasers on loopback.
using System;
using System.Threading;

namespace LaserController
{
    public static class Program
    {
        // LaserController [product of the second laser]; runs until Enter or until killed.
        public static void Main(string[] args)
        {
            string second = args.Length > 0 ? args[0] : "FSLOPAX1";
            using (var first = new LaserControllerHost("FSL1030X1", "L0001001", 50000))
            using (var other = new LaserControllerHost(second, "L0001002", 50001))
            {
                first.Start();
                other.Start();
                Console.WriteLine("FSL1030X1 L0001001 on 127.0.0.1:50000, " + second + " L0001002 on 127.0.0.1:50001; Enter stops.");
                if (Console.ReadLine() == null) Thread.Sleep(Timeout.Infinite); // no console: run until killed
            }
        }
    }
}
