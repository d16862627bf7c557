// Stands in for the maker's DataLinkTargetService program: runs the service on tcp://127.0.0.1:6060.
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace DataLinkTargetService
{
    public static class Program
    {
        /// <summary>
        /// DataLinkTargetService [--folder F] [--logconf FILE] [--device-port N]: files are saved under F, commands
        /// logged to the file its log4cplus configuration names, timestamps read from devices on port N (5555).
        /// </summary>
        public static void Main(string[] args)
        {
            string Option(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();
            const string fileKey = "log4cplus.appender.AppenderFile.File=";
            string logFile = Option("--logconf") is string conf && File.Exists(conf)
                ? File.ReadLines(conf).Where(l => l.StartsWith(fileKey)).Select(l => l.Substring(fileKey.Length)).FirstOrDefault() : null;
            using var service = new Service(devicePort: int.Parse(Option("--device-port") ?? "5555"), folder: Option("--folder"), logFile: logFile);
            service.Start();
            Console.WriteLine("DataLinkTargetService stand-in on tcp://127.0.0.1:6060; Ctrl+C stops it.");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
        }
    }
}
