// A stand-in for the ZigBee network-processor device, which is hardware: its command line.
using System;
using System.Threading;

namespace DeviceStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: DeviceStandIn.exe PORT [--format 1|2] [--stack 2.5.1] " +
                                        "[--ieee 0x00124B0001020304] [--type COORDINATOR|ROUTER|END_DEVICE]");
                return 2;
            }
            int format = 2;
            string stack = "2.5.1";
            ulong ieee = 0x00124B0001020304;
            string type = "COORDINATOR";
            for (int i = 1; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--format": format = int.Parse(args[i + 1]); break;
                    case "--stack": stack = args[i + 1]; break;
                    case "--ieee": ieee = Convert.ToUInt64(args[i + 1].Replace("0x", ""), 16); break;
                    case "--type": type = args[i + 1]; break;
                }
            }
            Device device = new Device(format, stack, ieee, type, Environment.CurrentDirectory);
            int port = device.Start(int.Parse(args[0]));
            Console.WriteLine("Device stand-in (format " + format + ", stack " + stack + ") on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
