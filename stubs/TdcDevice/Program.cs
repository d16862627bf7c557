// Stands in for the instrument itself: starts the device on 127.0.0.1 and advertises it as _scpitdc._tcp.local.
using System;
using System.Net;
using System.Threading;
using Makaretu.Dns;

namespace TdcDevice
{
    public static class Program
    {
        /// <summary>
        /// TdcDevice [port]: the port defaults to 5555, the one the shipped configurations name.
        /// </summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5555;
            using var device = new Device();
            device.Start(port);
            using var discovery = new ServiceDiscovery();
            discovery.Advertise(new ServiceProfile("TdcDevice-" + port, "_scpitdc._tcp", (ushort)port, new[] { IPAddress.Loopback }));
            Console.WriteLine($"TDC device stand-in answering SCPI on tcp://127.0.0.1:{port}; Ctrl+C stops it.");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
        }
    }
}
