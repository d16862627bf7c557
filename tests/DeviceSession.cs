using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using TdcGUI;
using Xunit;
using EventHandler = Util.ScpiEventManager.EventHandler;
using XmlParser = Util.ScpiEventManager.XmlParser;

namespace Tests
{
    /// <summary>
    /// The program's own joining, as the device tests share it: the instrument stand-in on a free loopback port, a
    /// ScpiCommunicator (connected to it unless the test connects it itself) and the shipped events file read by
    /// XmlParser over an EventHandler.
    /// </summary>
    public abstract class DeviceSession : IDisposable
    {
        protected readonly TdcDevice.Device device = new TdcDevice.Device();
        protected readonly int port;
        protected readonly ScpiCommunicator communicator = new ScpiCommunicator();
        protected readonly EventHandler events;

        protected DeviceSession(bool connect = true)
        {
            port = device.Start(0);
            if (connect)
                Assert.True(communicator.Connect("127.0.0.1", port, 3, 3));
            events = XmlParser.Extract(Path.Combine(AppContext.BaseDirectory, "config/events_definition.xml"), new EventHandler(communicator));
        }

        public void Dispose()
        {
            communicator.Dispose();
            device.Dispose();
        }

        protected static Dictionary<string, string> Args(params string[] pairs)
        {
            var args = new Dictionary<string, string>();
            for (int i = 0; i < pairs.Length; i += 2)
                args[pairs[i]] = pairs[i + 1];
            return args;
        }

        public static int FreeLoopbackPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
