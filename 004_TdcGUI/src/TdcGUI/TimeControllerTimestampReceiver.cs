/*
 * Receives raw timestamp frames on a ZeroMQ PAIR socket in a background thread and splits them
 * into 64-bit values that it enqueues on itself, so consumers dequeue straight from this object.
 * Start sets the running flag and launches the thread, and Stop clears the flag, waits for the
 * thread and closes the socket.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

using NLog;
using ZeroMQ;

namespace TdcGUI
{
    public class TimeControllerTimestampReceiver : ConcurrentQueue<ulong>, IDisposable
    {

        private readonly ZSocket zSocket;
        private readonly Thread workerThread;
        private int isRunning;
        private readonly Logger logger;

        public TimeControllerTimestampReceiver(ZContext zContext, uint port)
        {
            logger = LogManager.GetCurrentClassLogger();
            workerThread = new Thread(PullThread);

            // The socket binds on all interfaces, and a bind failure is only logged, so the object
            // is still constructed.
            zSocket = new ZSocket(zContext, ZSocketType.PAIR);
            zSocket.Bind($"tcp://0.0.0.0:{port}", out var result);
            if (result != null)
            {
                logger.Warn($"Unable to bind to port {port} : {result.Text}");
            }
        }

        public void Start()
        {
            while (Interlocked.Exchange(ref isRunning, 1) != 1);

            workerThread.Start();
        }

        public void Stop()
        {
            while (Interlocked.Exchange(ref isRunning, 0) != 0);
                logger.Trace("_isRunning is " + Interlocked.Add(ref isRunning, 0));

            // If the worker has not exited within one second the socket is left open here and is
            // disposed only by Dispose.
            if (workerThread.Join(1000))
            {
                zSocket.Close();
                zSocket.Dispose();
            }
        }

        private void PullThread()
        {
            try
            {
                while (Interlocked.Add(ref isRunning, 0) == 1)
                {
                    // Receive does not block, so EAGAIN only means no frame is waiting and the
                    // loop checks the flag again.
                    var result = zSocket.ReceiveFrame(ZSocketFlags.DontWait, out var recvErrorCode);
                    if (recvErrorCode == ZError.None)
                    {
                        var buffer = result.Read();
                        // Values are read every 8 bytes in the machine's byte order, and any
                        // trailing partial value is dropped. For example, a 20-byte frame yields
                        // values at offsets 0 and 8, and its last 4 bytes are ignored.
                        for (var i = 0; i + sizeof(ulong) <= buffer.GetLength(0); i += 8)
                        {
                            var tDcTimestamp = BitConverter.ToUInt64(buffer, i);
                            Enqueue(tDcTimestamp);
                        }
                    }
                    else if (recvErrorCode != ZError.EAGAIN)
                    {
                        // Any other receive error ends the thread, and the catch below discards it
                        // silently.
                        throw new ZException(recvErrorCode);
                    }
                }
            }
            catch (ZException)
            {
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose of unmanaged resources.
        /// </summary>
        /// <param name="disposing">Whether we're disposing managed resources too.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                zSocket.Dispose();
            }
        }
    }
}
