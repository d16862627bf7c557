/*
 * Log entry that also carries a list of nested entries.
 */
using System.Collections.Generic;

namespace Util.SCPI_Logger
{
    public class CollapsibleLogEntry: LogEntry
    {
        public List<LogEntry> Contents { get; set; }

    }
}
