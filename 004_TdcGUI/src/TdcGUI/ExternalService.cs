/*
 * Launches an external executable and supervises it, tracking it both through the Process object
 * it started and by a process name taken from the command path. Start checks Status, launches
 * through the static Start helper and then polls Status until the process shows up. Stop kills the
 * tracked Process if there is one, and otherwise every process with the matching name. Restart and
 * UpdateExecutionCommandAndArguments chain Stop and then Start, and Dispose releases the tracked
 * Process handle.
 */
using NLog;
using System;
using System.IO;
using System.Diagnostics;

namespace TdcGUI
{
    public class ExternalService : IDisposable
    {
        protected Logger logger;

        protected string ExecutionCommand { get; private set; }
        protected string ExecutionArguments { get; private set; }
        /// <summary>
        /// Set only by a successful instance Start and cleared by Stop, so it is null when the
        /// program was started elsewhere or not yet started.
        /// </summary>
        private Process process;

        public ExternalService(string executionCommand, string executionArguments = "")
        {
            logger = LogManager.GetCurrentClassLogger();
            ExecutionCommand = executionCommand;
            ExecutionArguments = executionArguments;
        }

        /// <summary>
        /// UseShellExecute is false, so FileName must name an executable rather than a document.
        /// Any launch failure returns null, and it is logged at Debug only when a logger is passed.
        /// </summary>
        public static Process Start(string executionCommand, string executionArguments = "", Logger logger = null, bool hideWindow = true)
        {
            Process process;

            try
            {
                process = new Process();
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.FileName = executionCommand;
                process.StartInfo.Arguments = executionArguments;
                process.StartInfo.CreateNoWindow = hideWindow;
                process.StartInfo.RedirectStandardOutput = false;

                process.Start();
            }
            catch (Exception ex)
            {
                logger?.Debug(ex.ToString());
                return null;
            }
            return process;
        }

        /// <summary>
        /// Passing force skips the already-running check, so a second instance can be launched.
        /// </summary>
        public virtual bool Start(bool force = false) // specific needs should be handled by overriding
        {
            logger.Trace("Starting " + GetProcessName() + " with command " + ExecutionCommand + " " + ExecutionArguments);

            if (!force && Status())
            {
                logger.Trace("Service already started");
                return true;
            }

            process = Start(ExecutionCommand, ExecutionArguments, logger);

            if (process == null)
            {
                return false;
            }

            // Polls Status up to 10 times at 50 ms intervals, about half a second in all, before
            // reporting failure.
            for (int i = 0; i < 10; i++)
            {
                if (Status())
                {
                    return true;
                }
                System.Threading.Thread.Sleep(50);
            }
            return false;
        }
        public bool Stop()
        {
            string processName = GetProcessName();
            logger.Debug("Stopping " + processName);
            if (!Status())
            {
                logger.Debug("Service already stopped");
                return true;
            }
            try
            {
                // With a tracked Process only that one is killed, even if Status saw another
                // process with the same name. Without one, every process with the name is killed
                // and success means none remain.
                if (process != null)
                {
                    Kill(process);
                    process = null;
                } else
                {
                    return Kill(processName);
                }              
            } catch (Exception ex)
            {
                logger.Debug($"Failed to stop {processName}: {ex}");
                return false;
            }
            return true;
        }

        private bool Kill(string processName)
        {
            foreach (var process in Process.GetProcessesByName(processName))
            {
                Kill(process);
            }
            return Process.GetProcessesByName(processName).Length == 0;
        }

        private void Kill(Process process)
        {
            logger.Debug($"About to kill process '{process.ProcessName}' (id: {process.Id}).");
            process.Kill();
            // Waits up to one second for exit but does not check the result before closing the
            // handle.
            process.WaitForExit(1000);
            process.Close();
        }

        public bool Restart()
        {
            logger.Trace("Restarting " + GetProcessName());
            // Start runs without force, and the && skips it whenever Stop returns false.
            return Stop() && Start();
        }

        public bool Status()
        {
            string processName = GetProcessName();
            logger.Trace("Checking whether " + processName + " is running");

            // Matching is by the whole name, as Stop kills by it, so "srv" does not match "srv2".
            foreach (var process in Process.GetProcesses())
            {
                if (process.ProcessName == processName)
                {
                    return true;
                }
            }

            // No process with the name was found, so this falls back to the tracked handle.
            // Refresh discards cached state before HasExited is read, and any exception is logged
            // at Trace and treated as not running.
            try
            {
                if (process == null)
                {
                    return false;
                }
                process.Refresh();
                if (!process.HasExited)
                {
                    return true;
                } 
            }
            catch (Exception ex)
            {
                logger.Trace(ex.ToString());
                return false;
            }
            return false;
        }

        /// <summary>
        /// Returns true without restarting when nothing changed. The new values are stored first,
        /// so Restart's Stop looks up by the new command's name when no Process is tracked, and
        /// Start launches the new command.
        /// </summary>
        public bool UpdateExecutionCommandAndArguments(string executionCommand, string executionArguments)
        {
            if (ExecutionCommand == executionCommand && ExecutionArguments == executionArguments)
            {
                return true;
            }

            ExecutionCommand = executionCommand;
            ExecutionArguments = executionArguments;

            return Restart();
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
                process?.Dispose();
            }
        }

        /// <summary>
        /// For a command such as "tools\srv.exe" this yields "srv", which has the same form as
        /// Process.ProcessName, with no extension.
        /// </summary>
        private string GetProcessName()
        {
            return Path.GetFileNameWithoutExtension(ExecutionCommand);
        }
    }
}
