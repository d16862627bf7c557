/*
 * Keeps a log as an observable list and exposes it read-only through Items. Both Log overloads
 * build an entry stamped with the running index and the current time, then hand it to AddLogEntry.
 * AddLogEntry clears the list each time the counter reaches a multiple of 1001, then adds the
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Util.SCPI_Logger
{
    public class LogContainer
    {
        
        private readonly ObservableCollection<LogEntry> logEntries;
        
        public ReadOnlyObservableCollection<LogEntry> Items { get; private set; }
        private const int MAX_LOG_ENTRIES = 1000;

        /// <summary>
        /// Shared running counter that starts at 1. It is bumped once per logged call and also
        /// decides when the list is cleared.
        /// </summary>
        private int index = 1;

        public LogContainer ()
        {
           logEntries = new ObservableCollection<LogEntry>();
            Items = new ReadOnlyObservableCollection<LogEntry>(logEntries);
        }

        public void Log(string message)
        {
            var newLogEntry = new LogEntry {Index = index, DateTime = DateTime.Now, Message = message} ;
            AddLogEntry(newLogEntry);

        }

        public void Log(string title, string message)
        {
            // The title becomes the visible Message. The nested detail entry reuses the same
            // index, because the counter only advances in AddLogEntry.
            var newLogEntry = new CollapsibleLogEntry
            {
                Index = index, DateTime = DateTime.Now, 
                Message = title, 
                Contents = new List<LogEntry> {
                    new LogEntry { Index = index, DateTime = DateTime.Now, Message =message}  
                } } ;
            AddLogEntry(newLogEntry);

        }

        private void AddLogEntry(LogEntry entry)
        {
            // With index starting at 1, the list is first cleared before entry 1001, after holding
            // entries 1–1000. The next clear comes before entry 2002.
            if (index % (MAX_LOG_ENTRIES+1) == 0)
            {
                logEntries.Clear();
            }
            logEntries.Add(entry);
            index++;
        }

    }
}
