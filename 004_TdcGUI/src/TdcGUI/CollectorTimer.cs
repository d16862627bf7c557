using System.Text;
using System.Threading;
using NLog;
using TdcGUI.src.TdcGUI.Exceptions;

namespace TdcGUI
{
    public class CollectorTimer
    {
        // Be aware of issues with raw bool on different platforms
        // long is choosen to fit Interlocked.Read() definition
        private long isRunning;
        private readonly Logger logger;

        /// <summary>
        /// RUNNING is 0, so a zeroed field would read as running; the constructor therefore sets
        /// NOT_RUNNING explicitly.
        /// </summary>
        private const int RUNNING = 0;
        private const int NOT_RUNNING = 1;

        private Thread thread;

        /// <summary>
        ///     Class constructor
        ///     Do notnot construct more than once!
        /// </summary>
        public CollectorTimer()
        {
            logger = LogManager.GetCurrentClassLogger();
            Interlocked.Exchange(ref isRunning, NOT_RUNNING);
        }

        public void Start()
        {
            // Each start creates a new thread; Stop only clears the flag, and the loop ends after
            // the current Acquire returns. A loop whose thread was replaced by a later start ends
            // too, after its current Acquire, so a quick Stop and Start never keeps two loops.
            thread = new Thread(Run);
            IsRunning = true;
            thread.Start();
            logger.Trace("Started");
        }

        public void Stop()
        {
            IsRunning = false;
            logger.Trace("Stopped");
        }

        // Tweaked ToString that shows helpful infos
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("---CollectAndProcessTimer::---");
            sb.AppendLine("isRunning: " + isRunning);
            sb.AppendLine("---CollectAndProcessTimer::---");
            return sb.ToString();
        }

        public void Run()
        {
            while (IsRunning && thread == Thread.CurrentThread)
            {
                try
                {
                    Context.Acquire();
                }
                catch (TdcConnexionException)
                {
                    IsRunning = false;
                    // stat bar is handled by upper level
                }
            }
        }

        #region Properties
        public AcquisitionContext Context { get; set; }
        public bool IsRunning
        {
            // Interlocked access keeps the flag consistent between the UI thread and the collector
            // thread.
            get => Interlocked.Read(ref isRunning) == RUNNING;
            private set => Interlocked.Exchange(ref isRunning, value ? RUNNING : NOT_RUNNING);
        }
        #endregion
    }
}
