// Stands in for clrzmq4 (ZeroMQ namespace): the PAIR socket members TimeControllerTimestampReceiver uses, handing on to NetMQ.
using System;
using NetMQ;
using NetMQ.Sockets;

namespace ZeroMQ
{
    public class ZContext { }

    public enum ZSocketType { PAIR }

    [Flags]
    public enum ZSocketFlags { None = 0, DontWait = 1 }

    /// <summary>An error; success is ZError.None (null).</summary>
    public class ZError
    {
        public static readonly ZError None = null;
        public static readonly ZError EAGAIN = new ZError("Resource temporarily unavailable");

        public ZError(string text) { Text = text; }

        public string Text { get; }
    }

    public class ZException : Exception
    {
        public ZException(ZError error) : base(error?.Text) { }
    }

    public class ZFrame
    {
        private readonly byte[] data;

        public ZFrame(byte[] data) { this.data = data; }

        public byte[] Read() { return data; }
    }

    public class ZSocket : IDisposable
    {
        private readonly PairSocket socket = new PairSocket();

        /// <summary>
        /// The context and type are ignored here, so every socket is a NetMQ PAIR socket, whereas
        /// clrzmq4 creates a native socket of the given type in the given context.
        /// </summary>
        public ZSocket(ZContext context, ZSocketType type) { }

        public bool Bind(string endpoint, out ZError error)
        {
            try
            {
                socket.Bind(endpoint);
                error = ZError.None;
            }
            catch (NetMQException e)
            {
                error = new ZError(e.Message);
            }
            return error == ZError.None;
        }

        /// <summary>With DontWait, returns null and EAGAIN when no frame is pending.</summary>
        public ZFrame ReceiveFrame(ZSocketFlags flags, out ZError error)
        {
            byte[] data;
            bool received = flags.HasFlag(ZSocketFlags.DontWait) ? socket.TryReceiveFrameBytes(out data) : (data = socket.ReceiveFrameBytes()) != null;
            error = received ? ZError.None : ZError.EAGAIN;
            return received ? new ZFrame(data) : null;
        }

        public void Close() { socket.Close(); }

        public void Dispose() { socket.Dispose(); }
    }
}
