// Stands in for the maker's library Elvis: Elvis.Zmq.Communicator over a NetMQ request socket, its CommunicatorException, Elvis.Scpi.Communicator.
using System;
using System.ComponentModel;
using System.Net.Sockets;
using System.Threading;
using NetMQ;
using NetMQ.Sockets;

namespace Elvis.Zmq
{
    public class CommunicatorException : Exception
    {
        public CommunicatorException(string message, Exception inner = null) : base(message, inner) { }
    }

    /// <summary>Thread-safe: one exchange at a time. A failed exchange marks the link down and raises Disconnected.</summary>
    public class Communicator : IDisposable, INotifyPropertyChanged
    {
        private readonly object sync = new object();
        private RequestSocket socket;
        private string address;

        public event EventHandler Connected;
        public event EventHandler Disconnected;
        public event PropertyChangedEventHandler PropertyChanged;
        public bool IsConnected { get; private set; }
        public string IP { get; private set; }

        /// <summary>Opens tcp://ip:port and checks the link with "*IDN?": up to retries tries, each waiting timeoutSeconds.</summary>
        public bool Connect(string ip, int port, int retries, int timeoutSeconds)
        {
            bool ok = true;
            lock (sync)
            {
                IP = ip;
                address = $"tcp://{ip}:{port}";
                try
                {
                    OpenSocket();
                    Exchange("*IDN?", retries, timeoutSeconds, 0);
                }
                catch (CommunicatorException)
                {
                    CloseSocket();
                    ok = false;
                }
            }
            SetState(ok);
            return ok;
        }

        public void Disconnect()
        {
            lock (sync)
                CloseSocket();
            SetState(false);
        }

        public string SendCommand(string command)
        {
            return SendCommand(command, 3, 3, 1);
        }

        /// <summary>Sends the command and returns the reply: up to retries tries, each waiting timeoutSeconds, retryDelaySeconds apart.</summary>
        public string SendCommand(string command, int retries, int timeoutSeconds, int retryDelaySeconds)
        {
            try
            {
                lock (sync)
                    return Exchange(command, retries, timeoutSeconds, retryDelaySeconds);
            }
            catch (CommunicatorException)
            {
                SetState(false);
                throw;
            }
        }

        public void Dispose()
        {
            lock (sync)
            {
                CloseSocket();
                IsConnected = false;
            }
        }

        private string Exchange(string command, int retries, int timeoutSeconds, int retryDelaySeconds)
        {
            if (socket == null)
                throw new CommunicatorException("Not connected");
            var timeout = TimeSpan.FromSeconds(timeoutSeconds);
            for (int i = 0; i < retries; i++)
            {
                if (i > 0)
                    Thread.Sleep(TimeSpan.FromSeconds(retryDelaySeconds));
                if (socket.TrySendFrame(timeout, command) && socket.TryReceiveFrameString(timeout, out string reply))
                    return reply;
                // A request socket still waiting for its reply cannot send again: start afresh.
                OpenSocket();
            }
            throw new CommunicatorException($"No reply from {address} to '{command}'");
        }

        private void OpenSocket()
        {
            CloseSocket();
            try
            {
                socket = new RequestSocket();
                socket.Options.Linger = TimeSpan.Zero;
                socket.Connect(address);
            }
            catch (Exception e) when (e is NetMQException || e is SocketException)
            {
                CloseSocket();
                throw new CommunicatorException($"Cannot open {address}", e);
            }
        }

        private void CloseSocket()
        {
            socket?.Dispose();
            socket = null;
        }

        private void SetState(bool connected)
        {
            bool changed;
            lock (sync)
            {
                changed = IsConnected != connected;
                IsConnected = connected;
            }
            if (!changed)
                return;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsConnected)));
            (connected ? Connected : Disconnected)?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Elvis.Scpi
{
    public class Communicator : Zmq.Communicator
    {
        /// <summary>True when the device answers "*IDN?"; false when offline or the exchange fails (which raises Disconnected).</summary>
        public bool CheckConnection()
        {
            if (!IsConnected)
                return false;
            try
            {
                return !string.IsNullOrEmpty(SendCommand("*IDN?"));
            }
            catch (Zmq.CommunicatorException)
            {
                return false;
            }
        }
    }
}
