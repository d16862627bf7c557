// Stands in for the time-to-digital converter instrument: its SCPI command set over a NetMQ reply socket, a store of settings and a simulated signal.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using NetMQ;
using NetMQ.Sockets;
using ScpiUtils;

namespace TdcDevice
{
    /// <summary>
    /// Settings are kept by SCPI header ("NAME VALUE" sets, "NAME?" reads). The signal: every PERIOD the
    /// start input gets a pulse and inputs 1-4 one each INPUT_OFFSET later, each with its own jitter.
    /// Counters, histograms and raw timestamps are computed from these pulses through the blocks' links
    /// (DELA adds its delay, TSCO passes a coincidence). All work runs on the poller's thread.
    /// </summary>
    public class Device : IDisposable
    {
        const long PERIOD = 100_000_000, INPUT_OFFSET = 1000, CALIBRATION_TIME = 2_000_000_000_000;
        const int RAW_CAPACITY = 1_000_000;
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        class Setting
        {
            public string Value;
            public bool Numeric;
            public string[] Choices;
        }

        /// <summary>
        /// Blocks that can feed a link; an output's link also takes a source by its index here (9-12 are GEN1-4).
        /// </summary>
        static readonly string[] Sources = new[] { "STAR" }.Concat(Numbered("INPU", 1, 4)).Concat(Numbered("DELA", 1, 4))
            .Concat(Numbered("GEN", 1, 8)).Concat(Numbered("DELA", 5, 8)).Concat(Numbered("TSCO", 1, 24)).ToArray();
        static readonly string[] Links = Sources.Append("NONE").ToArray();
        /// <summary>
        /// No licensed option is installed: the full help lists only these commands.
        /// </summary>
        static readonly string[] Unlicensed = { "*IDN?", "HELP?", "HELP:FULL?", "STAT?" };

        readonly Dictionary<string, Setting> settings = new Dictionary<string, Setting>();
        readonly Dictionary<string, Func<string>> queries = new Dictionary<string, Func<string>>();
        readonly Dictionary<string, System.Action> actions = new Dictionary<string, System.Action>();
        readonly Stopwatch clock = Stopwatch.StartNew();
        readonly long[] inputErrors = new long[5], rawErrors = new long[5], rawRefIndex = new long[5], rawRefTime = new long[5];
        readonly long[][] histograms = new long[5][];
        readonly Queue<long>[] coincidences = Enumerable.Range(0, 25).Select(n => new Queue<long>()).ToArray();
        readonly List<string>[] raw = new List<string>[5];
        long lastPulse, playStart, calibrationEnd = -CALIBRATION_TIME;
        bool playing;
        string calibrationResult = "SUCCESS";
        ResponseSocket socket;
        NetMQPoller poller;

        public Device()
        {
            foreach (var input in Numbered("INPU", 1, 4).Prepend("STAR"))
            {
                Choice(input + ":ENAB", "ON", "ON", "OFF");
                Number(input + ":THRE", "-0.5");
                Choice(input + ":EDGE", "FALL", "RISI", "FALL");
                Choice(input + ":SHAP", "OFF", "ON", "OFF");
                Number(input + ":COUN:INTE", "1000");
            }
            Number("STAR:DELA", "0");
            for (int n = 1; n <= 8; n++)
            {
                Number($"DELA{n}:VAL", "0");
                Link($"DELA{n}:LINK", $"INPU{(n - 1) % 4 + 1}");
                settings[$"GEN{n}:PNUM"] = new Setting { Value = "INF", Numeric = true, Choices = new[] { "INF" } };
                Number($"GEN{n}:PPER", "1000000");
                Number($"GEN{n}:PWID", "4000");
                Choice($"GEN{n}:TRIG:MODE", "AUTO", "AUTO", "EXT");
                Link($"GEN{n}:TRIG:LINK", "NONE");
                Number($"GEN{n}:TRIG:DELA", "0");
            }
            Number("REC:DUR", "1000000000000");
            Link("REC:TRIG:LINK", "NONE");
            for (int n = 1; n <= 24; n++)
            {
                Link($"TSCO{n}:FIR:LINK", n >= 5 && n <= 8 ? $"DELA{n - 4}" : "NONE");
                foreach (var part in new[] { ":SEC:LINK", ":WIND:BEGI:LINK", ":WIND:END:LINK" })
                    Link($"TSCO{n}{part}", "NONE");
                Number($"TSCO{n}:WIND:BEGI", "0");
                Number($"TSCO{n}:WIND:END", "0");
                int tsco = n;
                queries[$"TSCO{n}:COUN"] = () => CountCoincidences(tsco).ToString(Invariant);
                actions[$"TSCO{n}:COUN:CLE"] = () => coincidences[tsco].Clear();
            }
            for (int n = 1; n <= 4; n++)
            {
                int block = n;
                foreach (var data in new[] { "HIST", "RAW" })
                {
                    Link($"{data}{n}:REF:LINK", "STAR");
                    Link($"{data}{n}:STOP:LINK", $"TSCO{n + 4}");
                    Link($"{data}{n}:ENAB:LINK", "NONE");
                }
                Number($"HIST{n}:MIN", "0");
                Number($"HIST{n}:BWID", "100");
                Number($"HIST{n}:BCOU", "100");
                histograms[n] = new long[100];
                queries[$"HIST{n}:DATA"] = () => "[" + string.Join(", ", histograms[block]) + "]";
                actions[$"HIST{n}:FLUS"] = () => Array.Clear(histograms[block]);
                Choice($"RAW{n}:SEND", "OFF", "ON", "OFF");
                Choice($"RAW{n}:RES", "LOW", "LOW", "HIGH");
                raw[n] = new List<string>();
                queries[$"RAW{n}:DATA"] = () => TakeTimestamps(block);
                queries[$"RAW{n}:ERRO"] = () => rawErrors[block].ToString(Invariant);
                actions[$"RAW{n}:ERRO:CLE"] = () => rawErrors[block] = 0;
                Choice($"OUTP{n}:ENAB", "OFF", "ON", "OFF");
                Choice($"OUTP{n}:MODE", "NIM", "NIM", "TTL");
                Choice($"OUTP{n}:PULS", "OFF", "ON", "OFF");
                Number($"OUTP{n}:PULS:WIDT", "4000");
                Number($"OUTP{n}:DELA", "0");
                Link($"OUTP{n}:LINK", $"GEN{n}");
            }
            Link("OUTL:LINK", "NONE");
            Choice("DEV:SYNC", "INT", "INT", "EXT");
            Choice("DEV:RES", "LOW", "LOW", "HIGH");
            for (int ch = 0; ch <= 4; ch++)
            {
                int input = ch;
                string name = ch == 0 ? "STAR" : $"INPU{ch}";
                queries[name + ":COUN"] = () => Count(input);
                queries[name + ":ERRO"] = () => inputErrors[input].ToString(Invariant);
                actions[name + ":ERRO:CLE"] = () => inputErrors[input] = 0;
            }
            queries["*IDN"] = () => $"TdcDevice,TDC stand-in,SN{Port},1.0.4";
            queries["HELP"] = () => Help(Commands());
            queries["HELP:FULL"] = () => Help(Unlicensed);
            queries["STAT"] = queries["STATE"] = () => string.Join("\n", settings.Select(s => s.Key + " " + s.Value.Value));
            queries["REC:STAGE"] = () => playing && Now() < playStart + Value("REC:DUR") ? "PLAYING" : "STOPPED";
            queries["DEV:CAL"] = () => Now() < calibrationEnd + CALIBRATION_TIME ? "RUNNING" : calibrationResult;
            queries["DEV:DNL"] = () => OnOff(queries["DEV:CAL"]() != "SUCCESS");
            queries["DEV:SYNC:WARN"] = () => OnOff(External);
            queries["DEV:SHAP"] = () => "ON";
            queries["DEV:RES:LOW:BWID"] = () => Resolution("LOW").ToString(Invariant);
            queries["DEV:RES:HIGH:BWID"] = () => Resolution("HIGH").ToString(Invariant);
            queries["DEV:RES:HIGH:AVA"] = () => "ON";
            actions["REC:PLAY"] = () => { playing = true; playStart = Now(); };
            actions["REC:STOP"] = () => playing = false;
            // Calibrating takes CALIBRATION_TIME and fails without the internal clock.
            actions["DEV:CAL:RUN"] = () => { calibrationEnd = Now(); calibrationResult = External ? "FAILURE" : "SUCCESS"; };
        }

        public int Port { get; private set; }

        /// <summary>
        /// Answers on tcp://127.0.0.1:port; port 0 takes a free one. Returns the port.
        /// </summary>
        public int Start(int port)
        {
            socket = new ResponseSocket();
            if (port == 0)
                port = socket.BindRandomPort("tcp://127.0.0.1");
            else
                socket.Bind($"tcp://127.0.0.1:{port}");
            Port = port;
            socket.ReceiveReady += (s, e) => e.Socket.SendFrame(Answer(e.Socket.ReceiveFrameString()));
            var timer = new NetMQTimer(TimeSpan.FromMilliseconds(100));
            timer.Elapsed += (s, e) => Advance();
            poller = new NetMQPoller { socket, timer };
            poller.RunAsync();
            return port;
        }

        public void Dispose()
        {
            poller?.Dispose();
            socket?.Dispose();
        }

        /// <summary>
        /// A request may hold several commands joined by ";:"; the non-empty replies are joined by ";".
        /// A setter replies nothing, a refused command "ERROR: reason".
        /// </summary>
        string Answer(string request)
        {
            Advance();
            try
            {
                return string.Join(";", ScpiCommand.Split(request).Select(Execute).Where(r => r != ""));
            }
            catch (InvalidScpiCommandException)
            {
                return "ERROR: only ASCII commands are understood";
            }
        }

        string Execute(ScpiCommand command)
        {
            var name = command.Name?.ToUpperInvariant() ?? "";
            var value = command.Argument?.ToUpperInvariant();
            if (command.Type == ScpiCommandType.Getter)
            {
                if (settings.TryGetValue(name, out var read))
                    return read.Value;
                if (queries.TryGetValue(name, out var query))
                    return query();
            }
            else if (value == null && actions.TryGetValue(name, out var action))
            {
                action();
                return "";
            }
            else if (value != null && settings.TryGetValue(name, out var setting))
            {
                if (setting.Choices == Links && int.TryParse(value, out int index) && index >= 0 && index < Sources.Length)
                    value = Sources[index];
                if (!(setting.Choices?.Contains(value) == true || setting.Numeric && double.TryParse(value, NumberStyles.Float, Invariant, out _)))
                    return $"ERROR: invalid value '{command.Argument}' for {name}";
                setting.Value = value;
                if (name.StartsWith("HIST"))
                    histograms[name[4] - '0'] = new long[Math.Max(0, Value(name.Substring(0, 5) + ":BCOU"))];
                if (name.StartsWith("RAW") && name.EndsWith(":SEND") && value == "ON")
                    RestartRaw(name[3] - '0');
                return "";
            }
            return $"ERROR: undefined header '{command}'";
        }

        /// <summary>
        /// Events of the inputs in the last integration time (ms); none without the internal clock.
        /// </summary>
        string Count(int input)
        {
            string name = input == 0 ? "STAR" : $"INPU{input}";
            long now = Now(), from = Math.Max(0, now - Value(name + ":COUN:INTE") * 1_000_000_000);
            bool counting = settings[name + ":ENAB"].Value == "ON" && !External;
            return (counting ? now / PERIOD - from / PERIOD : 0).ToString(Invariant);
        }

        /// <summary>
        /// Coincidences that TSCO n passed in the start input's last integration time, pulse by pulse as the inputs count;
        /// older ones are forgotten.
        /// </summary>
        long CountCoincidences(int n)
        {
            long from = lastPulse - Value("STAR:COUN:INTE") * 1_000_000_000 / PERIOD;
            while (coincidences[n].Count > 0 && coincidences[n].Peek() <= from)
                coincidences[n].Dequeue();
            return coincidences[n].Count;
        }

        /// <summary>
        /// Hands out and forgets the timestamps that RAW block n gathered: one line "time,refIndex" each,
        /// time in ps after the last event of the block's REF source (after the start of sending when REF is
        /// NONE), refIndex counting those REF events.
        /// </summary>
        string TakeTimestamps(int n)
        {
            var lines = string.Join("\n", raw[n]);
            raw[n].Clear();
            return lines;
        }

        void RestartRaw(int n)
        {
            raw[n].Clear();
            rawRefIndex[n] = 0;
            rawRefTime[n] = lastPulse * PERIOD;
        }

        /// <summary>
        /// Runs the pulses up to now through the blocks.
        /// </summary>
        void Advance()
        {
            long last = Now() / PERIOD;
            if (last <= lastPulse)
                return;
            bool[] enabled = Enumerable.Range(0, 5).Select(ch => settings[(ch == 0 ? "STAR" : $"INPU{ch}") + ":ENAB"].Value == "ON").ToArray();
            long starDelay = Value("STAR:DELA"), resolution = Resolution(settings["DEV:RES"].Value), stop = playStart + Value("REC:DUR");
            var tsco = Enumerable.Range(1, 24).Where(n => settings[$"TSCO{n}:FIR:LINK"].Value != "NONE").Select(n => (n, Source($"TSCO{n}"))).ToArray();
            var hist = Enumerable.Range(1, 4).Select(n => (n, Source(settings[$"HIST{n}:REF:LINK"].Value), Source(settings[$"HIST{n}:STOP:LINK"].Value),
                Value($"HIST{n}:MIN"), Math.Max(1, Value($"HIST{n}:BWID")))).ToArray();
            var raws = Enumerable.Range(1, 4).Where(n => settings[$"RAW{n}:SEND"].Value == "ON").Select(n => (n, Source(settings[$"RAW{n}:REF:LINK"].Value),
                Source(settings[$"RAW{n}:STOP:LINK"].Value), Resolution(settings[$"RAW{n}:RES"].Value))).ToArray();
            var t = new long?[5];
            bool calibrationFailed = calibrationResult == "FAILURE";
            for (long k = lastPulse + 1; k <= last; k++)
            {
                for (int ch = 0; ch < 5; ch++)
                {
                    t[ch] = enabled[ch] && !External ? (k * PERIOD + (ch == 0 ? starDelay : INPUT_OFFSET) + Jitter(k, ch)) / resolution * resolution : null;
                    // Error code 1 (bad calibration) stands while the last calibration failed.
                    if (enabled[ch] && calibrationFailed)
                        inputErrors[ch] = 1;
                }
                foreach (var (n, coincidence) in tsco)
                    if (coincidence(t) != null)
                        coincidences[n].Enqueue(k);
                if (playing && k * PERIOD >= playStart && k * PERIOD < stop)
                    foreach (var (n, reference, stopSource, min, width) in hist)
                    {
                        long? d = stopSource(t) - reference(t) - min;
                        if (d >= 0 && d / width < histograms[n].Length)
                            histograms[n][d.Value / width]++;
                    }
                foreach (var (n, reference, stopSource, rawResolution) in raws)
                {
                    long? r = reference(t), s = stopSource(t);
                    if (r != null)
                    {
                        rawRefIndex[n]++;
                        rawRefTime[n] = r.Value;
                    }
                    if (s == null)
                        continue;
                    if (raw[n].Count >= RAW_CAPACITY)
                        rawErrors[n]++;
                    else
                        raw[n].Add($"{(s.Value - rawRefTime[n]) / rawResolution * rawResolution},{rawRefIndex[n]}");
                }
            }
            lastPulse = last;
            foreach (var (n, _) in tsco)
                CountCoincidences(n);
        }

        /// <summary>
        /// The event time of a source block for one pulse, from the inputs' times; null when it has none.
        /// Generators and unknown blocks carry no input events; so does a loop of links.
        /// </summary>
        Func<long?[], long?> Source(string name, int depth = 0)
        {
            string block = new string(name.TakeWhile(char.IsLetter).ToArray());
            int.TryParse(name.Substring(block.Length), out int n);
            string Get(string part) => settings[name + part].Value;
            if (depth > 10)
                return t => null;
            switch (block)
            {
                case "STAR":
                    return t => t[0];
                case "INPU":
                    return t => t[n];
                case "DELA":
                    var delayed = Source(Get(":LINK"), depth + 1);
                    long delay = Value(name + ":VAL");
                    return t => delayed(t) + delay;
                case "TSCO":
                    // Passes the SEC event when it falls in the window [BEGI source + BEGI, END source + END];
                    // a window source of NONE means the FIR event; with SEC NONE the FIR event passes.
                    var first = Source(Get(":FIR:LINK"), depth + 1);
                    var second = Source(Get(":SEC:LINK"), depth + 1);
                    var begin = Get(":WIND:BEGI:LINK") == "NONE" ? first : Source(Get(":WIND:BEGI:LINK"), depth + 1);
                    var end = Get(":WIND:END:LINK") == "NONE" ? first : Source(Get(":WIND:END:LINK"), depth + 1);
                    bool alone = Get(":SEC:LINK") == "NONE";
                    long from = Value(name + ":WIND:BEGI"), to = Value(name + ":WIND:END");
                    return t =>
                    {
                        long? f = first(t);
                        if (f == null || alone)
                            return f;
                        long? s = second(t);
                        return s >= begin(t) + from && s <= end(t) + to ? s : null;
                    };
                default:
                    return t => null;
            }
        }

        void Choice(string name, string value, params string[] choices) => settings[name] = new Setting { Value = value, Choices = choices };
        void Number(string name, string value) => settings[name] = new Setting { Value = value, Numeric = true };
        void Link(string name, string value) => settings[name] = new Setting { Value = value, Choices = Links };
        long Value(string name) => (long)double.Parse(settings[name].Value, Invariant);
        bool External => settings["DEV:SYNC"].Value == "EXT";
        long Now() => clock.Elapsed.Ticks * 100_000;

        /// <summary>
        /// Every command, with the choices of the few-valued settings: the "HELP?" list. The raw timestamps
        /// query is left out, as reading it takes the timestamps away from the data link.
        /// </summary>
        IEnumerable<string> Commands() =>
            Unlicensed.Concat(settings.SelectMany(s => s.Value.Choices == null || s.Value.Choices == Links || s.Value.Numeric
                ? new[] { s.Key + "?", s.Key } : s.Value.Choices.Select(c => s.Key + " " + c).Prepend(s.Key + "?")))
            .Concat(queries.Keys.Where(q => !q.EndsWith(":DATA") || q.StartsWith("HIST")).Select(q => q + "?").Except(Unlicensed).Where(q => q != "STATE?"))
            .Concat(actions.Keys);

        /// <summary>
        /// "HELP=", "[", one "'command'," line each, "]": read both by quotes after '=' and line by line.
        /// </summary>
        static string Help(IEnumerable<string> commands) => "HELP=\n[\n" + string.Join(",\n", commands.Select(c => $"'{c}'")) + "\n]";

        static long Resolution(string mode) => mode == "HIGH" ? 20 : 100;
        static string OnOff(bool on) => on ? "ON" : "OFF";
        static IEnumerable<string> Numbered(string block, int from, int to) => Enumerable.Range(from, to - from + 1).Select(n => block + n);

        /// <summary>
        /// A repeatable, roughly normal jitter of about 30 ps for pulse k on input ch.
        /// </summary>
        static long Jitter(long k, int ch)
        {
            ulong x = (ulong)(k * 5 + ch) * 0x9E3779B97F4A7C15UL;
            x ^= x >> 31;
            x *= 0xBF58476D1CE4E5B9UL;
            x ^= x >> 29;
            return ((long)(x & 0xFF) + (long)(x >> 8 & 0xFF) + (long)(x >> 16 & 0xFF) + (long)(x >> 24 & 0xFF) - 510) / 5;
        }
    }
}
