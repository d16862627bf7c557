// Part of the DataLinkTargetService stand-in: one running save of a device channel's timestamps.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using NetMQ;
using NetMQ.Sockets;

namespace DataLinkTargetService
{
    /// <summary>
    /// Every 100 ms takes the timestamps the device gathered for the channel ("RAW&lt;n&gt;:DATA?", one
    /// "time,refIndex" line each) and appends them to the file: ascii one line each ("time" or "time,refIndex"),
    /// bin little-endian 64-bit values (time, then refIndex when kept). A failed exchange or write is kept as an error.
    /// </summary>
    class Save
    {
        readonly string device;
        readonly int channel;
        readonly bool binary, withRefIndex;
        readonly FileStream file;
        readonly List<string> errors = new List<string>();
        readonly Thread thread;
        volatile bool running = true;
        long count;
        DateTime lastData = DateTime.Now;

        public Save(string device, int channel, string path, bool binary, bool withRefIndex)
        {
            this.device = device;
            this.channel = channel;
            this.binary = binary;
            this.withRefIndex = withRefIndex;
            file = new FileStream(path, FileMode.Create, FileAccess.Write);
            thread = new Thread(Run) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            running = false;
            thread.Join();
            file.Dispose();
        }

        public object Status()
        {
            lock (errors)
                return new
                {
                    acquisitions_count = count,
                    inactivity = (DateTime.Now - lastData).TotalSeconds,
                    errors = errors.Select(e => new { description = e }).ToArray()
                };
        }

        void Run()
        {
            RequestSocket socket = null;
            // One last take after Stop, so the timestamps gathered up to it are saved too.
            for (bool last = false; !last; Thread.Sleep(100))
            {
                last = !running;
                try
                {
                    if (socket == null)
                    {
                        socket = new RequestSocket();
                        socket.Options.Linger = TimeSpan.Zero;
                        socket.Connect(device);
                    }
                    if (!socket.TrySendFrame(TimeSpan.FromSeconds(1), $"RAW{channel}:DATA?") || !socket.TryReceiveFrameString(TimeSpan.FromSeconds(1), out string reply))
                        throw new IOException($"no reply from {device}");
                    if (reply.StartsWith("ERROR"))
                        throw new IOException(reply);
                    Write(reply.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(line => line.Split(',').Select(v => long.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToArray());
                }
                catch (Exception e)
                {
                    socket?.Dispose();
                    socket = null;
                    lock (errors)
                        errors.Add(e.Message);
                }
            }
            socket?.Dispose();
        }

        void Write(long[][] timestamps)
        {
            if (timestamps.Length == 0)
                return;
            var values = timestamps.Select(t => withRefIndex ? t : t.Take(1).ToArray());
            byte[] data = binary ? values.SelectMany(t => t).SelectMany(BitConverter.GetBytes).ToArray()
                : System.Text.Encoding.ASCII.GetBytes(string.Concat(values.Select(t => string.Join(",", t) + "\n")));
            file.Write(data);
            file.Flush();
            lock (errors)
            {
                count += timestamps.Length;
                lastData = DateTime.Now;
            }
        }
    }
}
