using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using TdcGUI;
using Util;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Coincidence counters, generators, outputs and timestamp saving: the transceivers refuse behind the licence
    /// check; the models, the shipped event definitions and the instrument and data-link stand-ins below them are
    /// joined as the program joins them.
    /// </summary>
    public class ProgramCTests : DeviceSession
    {
        private long Count(string id) => (long)events.TriggerEvent(id, null, true)[0];

        [Fact]
        public void CoincidenceCountersCountEachCombinationOfTheirInputs()
        {
            // The transceiver's layout for a 10 ns window: inputs 2-4 one window apart, the combiners' windows
            // in windows after their first event.
            const double width = 10000;
            var windows = new Dictionary<string, (double Begin, double End)> { ["12"] = (0.5, 1.5), ["13"] = (1.5, 2.5), ["14"] = (2.5, 3.5),
                ["23"] = (1.5, 2.5), ["24"] = (2.5, 3.5), ["34"] = (2.5, 3.5), ["123"] = (0, 2), ["124"] = (1, 3), ["134"] = (0, 2), ["234"] = (0, 2), ["1234"] = (1, 3) };
            // Input n's own delay on DELAn, and for inputs 2-4 on its spaced copy DELA(n+4) as the transceiver sends it;
            // input 1's copy follows DELA1.
            void Delay(int input, double windows)
            {
                events.TriggerEvent("GUI_SetInputDelay", Args("$blockNumber", input.ToString(), "$value", (windows * width).ToString()));
                if (input > 1)
                    events.TriggerEvent("GUI_SetInputDelay", Args("$blockNumber", (input + 4).ToString(), "$value", ((input - 1 + windows) * width).ToString()));
            }
            // Over the 100 ms integration time the start input counts 1000 pulses; so does each counter whose inputs all take part.
            void AssertCountsWithout(char input)
            {
                events.TriggerEvent("GUI_ClearCoincidenceCounters");
                Thread.Sleep(300);
                Assert.Equal(1000L, Count("GUI_getStartCount"));
                foreach (var counter in windows.Keys)
                    Assert.True(Count("GUI_getCoincidenceCount" + counter) == (counter.Contains(input) ? 0 : 1000), counter + " without " + input);
            }
            events.TriggerEvent("GUI_BaseConfig");
            events.TriggerEvent("GUI_SetupCombinersCoincidenceConfig");
            for (int input = 2; input <= 4; input++)
                Delay(input, 0);
            foreach (var window in windows)
                events.TriggerEvent("GUI_setCoincidenceWindowDelays" + window.Key, Args("$delayBegin", (window.Value.Begin * width).ToString(), "$delayEnd", (window.Value.End * width).ToString()));
            events.TriggerEvent("GUI_SetAllIntegrationTimes", Args("$value", "100"));
            events.TriggerEvent("GUI_Ch3", Args("$value", "OFF"));

            AssertCountsWithout('3');
            Assert.Equal(0L, (long)events.TriggerEvent("GUI_getInputCount", Args("$blockNumber", "3"), true)[0]);
            // An input delayed out of its windows (half a window either side for the pairs, a whole one for the rest)
            // leaves the counters that involve it, whichever pair it starts or ends.
            events.TriggerEvent("GUI_Ch3", Args("$value", "ON"));
            foreach (int delayed in new[] { 1, 2, 3 })
            {
                Delay(delayed, 1.2);
                AssertCountsWithout((char)('0' + delayed));
                Delay(delayed, 0);
            }
        }

        [Fact]
        public void GeneratorRefusesUnlicensedAndTheDeviceRunsTheClockItWouldSend()
        {
            var model = new GeneratorDataModel(1);
            model.SetDefaultValues();
            model.PulsePattern = PulsePatternType.CLOCK;
            model.Clock.Period.SetTime(2, TimeUnit.MicroSec, TimeUnit.PicoSec);
            var generator = new GeneratorTransceiver(1) { EventHandler = events, GeneratorDataModel = model };

            LicenseChecker.CheckCommandsAvailability(generator);
            generator.PushAll();

            Assert.False(generator.ClockTransceiver.CommandsAreLicensed);
            Assert.Equal("INF;1000000;4000", communicator.SendCommand("GEN1:PNUM?;:GEN1:PPER?;:GEN1:PWID?", true));
            // The clock transceiver's init: an endless pulse train of half-period pulses, triggered internally.
            events.TriggerEvent("GUI_Generator_Init", Args("$blockNumber", "1", "$pnum", "INF", "$pper", model.Clock.Period.TimeValueToPicoseconds().ToString(),
                "$pwid", model.Clock.PulseWidth.TimeValueToPicoseconds().ToString()));
            events.TriggerEvent("GUI_Generator_InternalTrigger", Args("$blockNumber", "1"));
            Assert.Equal("INF;2000000;1000000;AUTO", communicator.SendCommand("GEN1:PNUM?;:GEN1:PPER?;:GEN1:PWID?;:GEN1:TRIG:MODE?", true));
        }

        [Fact]
        public void OutputRefusesUnlicensedAndTheDeviceLinksTheSourceItWouldSend()
        {
            var model = new OutputDataModel(1);
            model.SetDefaultValues();
            model.OutputSource = OutputSource.Generator4;
            var output = new OutputTransceiver(2) { EventHandler = events, OutputDataModel = model };

            LicenseChecker.CheckCommandsAvailability(output);
            output.PushAll();

            Assert.False(output.CommandsAreLicensed);
            Assert.Equal("OFF;GEN2", communicator.SendCommand("OUTP2:ENAB?;:OUTP2:LINK?", true));
            // Generators 1-4 are the device's sources 9-12.
            events.TriggerEvent("GUI_Out", Args("$blockNumber", "2", "$value", "ON"));
            events.TriggerEvent("GUI_Out_Source", Args("$blockNumber", "2", "$sourceNumber", "12"));
            Assert.Equal("ON;GEN4", communicator.SendCommand("OUTP2:ENAB?;:OUTP2:LINK?", true));
        }

        [Fact]
        public void DataLinkSavesTheDeviceTimestampsToTheNamedFile()
        {
            int linkPort = FreeLoopbackPort();
            using var service = new DataLinkTargetService.Service($"tcp://127.0.0.1:{linkPort}", port);
            service.Start();
            using var link = new Elvis.Zmq.Communicator();
            Assert.True(link.Connect("127.0.0.1", linkPort, 3, 3));
            var saving = new SavingOptionsDataModel();
            saving.SetDefaultValues();
            string changed = null;
            saving.PropertyChanged += (s, e) => changed = e.PropertyName;
            saving.SavingDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            saving.AreRefIndexSaved = true;
            Directory.CreateDirectory(saving.SavingDirectory);
            string file = Path.Combine(saving.SavingDirectory, saving.GetTimestampsFileName(1)), id = "GUI-1@127.0.0.1";
            var block = Args("$blockNumber", "1");
            try
            {
                // The raw transceiver's sequence for input 1 against the start.
                events.TriggerEvent("GUI_Raw_Link", Args("$blockNumber", "1", "$start", "STAR", "$stop", "TSCO5"));
                events.TriggerEvent("GUI_Clear_Raw_Errors", block);
                DataLinkTargetAnswer.Deserialize<DataLinkTargetAnswerStart>(link.SendCommand($"start-save --id \"{id}\" --channel 1 --address 127.0.0.1 --filename \"{file}\" --format ascii --with-ref-index"));
                events.TriggerEvent("GUI_Acqu_StartRaw", block);
                Thread.Sleep(400);
                events.TriggerEvent("GUI_Acqu_StopRaw");
                Assert.True(DataLinkTargetAnswer.Deserialize<DataLinkTargetAnswerList>(link.SendCommand("list")).Contains(id));
                var stop = DataLinkTargetAnswer.Deserialize<DataLinkTargetAnswerStop>(link.SendCommand("stop " + id));

                Assert.Equal(nameof(SavingOptionsDataModel.SavingDirectory), changed);
                Assert.EndsWith("Results_Timestamps_C1.txt", file);
                Assert.Empty(stop.Status.Errors);
                Assert.Equal(0L, (long)events.TriggerEvent("GUI_Get_Raw_Errors", block, true)[0]);
                // Input 1 answers 1 ns after each start (100 ps bins), one start after another.
                var lines = File.ReadAllLines(file).Select(line => line.Split(',').Select(long.Parse).ToArray()).ToList();
                Assert.Equal(stop.Status.AcquisitionsCount, lines.Count);
                Assert.True(lines.Count > 1000);
                Assert.All(lines, line => Assert.InRange(line[0], 800, 1200));
                Assert.Equal(Enumerable.Range(0, lines.Count).Select(i => lines[0][1] + i), lines.Select(line => line[1]));
            }
            finally
            {
                Directory.Delete(saving.SavingDirectory, true);
            }
        }

        [Fact]
        public void AClockRefusesTheExternalTrigger()
        {
            var model = new GeneratorDataModel(1);
            model.SetDefaultValues();
            model.PulsePattern = PulsePatternType.CLOCK;

            var e = Assert.Throws<TdcGUIException>(() => model.Trigger.Mode = TriggerMode.EXT);
            Assert.Equal(TdcGUIExcTag.ExternalTriggerIncompatibleWithClock, e.Tag);
            Assert.Equal(TriggerMode.INT, model.Clock.Trigger.Mode);
            model.PulsePattern = PulsePatternType.SPULSE;
            model.Trigger.Mode = TriggerMode.EXT;
            Assert.Equal(TriggerMode.EXT, model.Spulse.Trigger.Mode);
        }
    }
}
