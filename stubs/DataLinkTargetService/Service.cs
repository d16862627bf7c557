// Stands in for the maker's DataLinkTargetService: the local service that saves the raw timestamps of a device's
// channel to a file, driven by "version", "list", "start-save", "stop" and "status" over a NetMQ reply socket.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using NetMQ;
using NetMQ.Sockets;
using Newtonsoft.Json;

namespace DataLinkTargetService
{
    /// <summary>
    /// Every reply is JSON; a refused command replies {"error": {"description": ...}}.
    /// </summary>
    public class Service : IDisposable
    {
        readonly string address, folder, logFile;
        readonly int devicePort;
        readonly Dictionary<string, Save> saves = new Dictionary<string, Save>();
        Thread thread;
        volatile bool running;

        /// <param name="devicePort">The SCPI port of the devices whose timestamps are saved (start-save names only their IP).</param>
        /// <param name="folder">Relative file names are saved under it.</param>
        /// <param name="logFile">Each command is appended to it.</param>
        public Service(string address = "tcp://127.0.0.1:6060", int devicePort = 5555, string folder = null, string logFile = null)
        {
            this.address = address;
            this.devicePort = devicePort;
            this.folder = folder ?? "";
            this.logFile = logFile;
        }

        public void Start()
        {
            var socket = new ResponseSocket();
            socket.Bind(address);
            running = true;
            thread = new Thread(() => Serve(socket)) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            running = false;
            thread?.Join();
            lock (saves)
            {
                foreach (var save in saves.Values)
                    save.Stop();
                saves.Clear();
            }
        }

        public void Dispose() => Stop();

        void Serve(ResponseSocket socket)
        {
            using (socket)
                while (running)
                    if (socket.TryReceiveFrameString(TimeSpan.FromMilliseconds(100), out string command))
                        socket.SendFrame(Answer(command));
        }

        string Answer(string command)
        {
            if (logFile != null)
                File.AppendAllText(logFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {command}{Environment.NewLine}");
            var args = Split(command);
            try
            {
                lock (saves)
                    switch (args.FirstOrDefault())
                    {
                        case "version":
                            return JsonConvert.SerializeObject(new { version = typeof(Service).Assembly.GetName().Version.ToString() });
                        case "list":
                            return JsonConvert.SerializeObject(new { acquisitions = saves.Keys });
                        case "start-save":
                            StartSave(Options(args.Skip(1)));
                            return "{}";
                        case "stop":
                            var save = Find(args);
                            save.Stop();
                            saves.Remove(args[1]);
                            return JsonConvert.SerializeObject(new { status = save.Status() });
                        case "status":
                            return JsonConvert.SerializeObject(Find(args).Status());
                        default:
                            throw new ArgumentException($"unknown command '{command}'");
                    }
            }
            catch (Exception e)
            {
                return JsonConvert.SerializeObject(new { error = new { description = e.Message } });
            }
        }

        void StartSave(Dictionary<string, string> options)
        {
            string Option(string name) => options.TryGetValue(name, out var value) && value != null ? value : throw new ArgumentException($"start-save needs --{name}");
            string id = Option("id"), format = Option("format");
            if (saves.ContainsKey(id))
                throw new ArgumentException($"acquisition '{id}' is already running");
            if (format != "ascii" && format != "bin")
                throw new ArgumentException($"unknown format '{format}'");
            saves[id] = new Save($"tcp://{Option("address")}:{devicePort}", int.Parse(Option("channel")), Path.Combine(folder, Option("filename")),
                format == "bin", options.ContainsKey("with-ref-index"));
        }

        Save Find(List<string> args)
        {
            if (args.Count < 2 || !saves.TryGetValue(args[1], out var save))
                throw new ArgumentException($"no acquisition '{args.ElementAtOrDefault(1)}'");
            return save;
        }

        /// <summary>
        /// "--name value" pairs; a name followed by another name or nothing is a flag (null value).
        /// </summary>
        static Dictionary<string, string> Options(IEnumerable<string> args)
        {
            var options = new Dictionary<string, string>();
            string name = null;
            foreach (var arg in args)
                if (arg.StartsWith("--"))
                    options[name = arg.Substring(2)] = null;
                else if (name != null)
                    options[name] = arg;
            return options;
        }

        /// <summary>
        /// Splits on spaces outside double quotes; inside quotes a backslash takes the next character as is.
        /// </summary>
        public static List<string> Split(string command)
        {
            var args = new List<string>();
            var current = new StringBuilder();
            bool quoted = false, any = false;
            for (int i = 0; i < command.Length; i++)
            {
                char c = command[i];
                if (c == '"')
                {
                    quoted = !quoted;
                    any = true;
                }
                else if (quoted && c == '\\' && i + 1 < command.Length)
                    current.Append(command[++i]);
                else if (c == ' ' && !quoted)
                {
                    if (any)
                        args.Add(current.ToString());
                    current.Clear();
                    any = false;
                }
                else
                {
                    current.Append(c);
                    any = true;
                }
            }
            if (any)
                args.Add(current.ToString());
            return args;
        }
    }
}
