/*
 * Single log record holding a sequence index, timestamp and message.
 */
using System;

namespace Util.SCPI_Logger
{
    public class LogEntry: Notifier
    {
        public DateTime DateTime { get; set; }

        public int Index { get; set; }

        public string Message { get; set; }

    }
}
