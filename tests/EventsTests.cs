using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using ScpiUtils;
using Sprache;
using TdcGUI;
using Util.SCPI_Logger;
using Xunit;
using EventHandler = Util.ScpiEventManager.EventHandler;
using XmlParser = Util.ScpiEventManager.XmlParser;

namespace Tests
{
    /// <summary>
    /// The program's own joining: the shipped events file read by XmlParser, an EventHandler over a
    /// ScpiCommunicator, and the instrument stand-in answering on a free loopback port.
    /// </summary>
    public class EventsTests : DeviceSession
    {
        [Fact]
        public void EveryEventTheCodeTriggersIsDefinedWithHeadersTheDeviceKnows()
        {
            var root = AppContext.BaseDirectory;
            // Climbs the parent folders of the output directory until one holds the GUI project.
            // If none does, GetDirectoryName ends at null and Path.Combine throws.
            while (!Directory.Exists(Path.Combine(root, "004_TdcGUI")))
                root = Path.GetDirectoryName(root);
            // Event ids are the "GUI_..." literals of the code; $"GUI_Ch{Number}..." stands for inputs 0 to 4.
            var ids = Directory.GetFiles(Path.Combine(root, "004_TdcGUI", "src"), "*.cs", SearchOption.AllDirectories)
                .SelectMany(file => Regex.Matches(File.ReadAllText(file), "\"(GUI_[A-Za-z0-9_{}]+)\"").Select(m => m.Groups[1].Value))
                .SelectMany(id => Enumerable.Range(0, 5).Select(n => id.Replace("{Number}", n.ToString()))).Distinct().ToList();
            // Every single-quoted entry of the help reply is parsed as a ScpiCommand, and its Name
            // joins the set of headers the device knows.
            var help = Regex.Matches((string)events.TriggerEvent("GUI_GetHELP")[0], "'([^']*)'").Select(m => new ScpiCommand(m.Groups[1].Value).Name).ToHashSet();

            // Guards against a scan that finds nothing, which would let the loop below pass
            // without checking anything.
            Assert.True(ids.Count > 100);
            foreach (var id in ids)
            {
                // An id such as "GUI_Ch{Number}" has been expanded to GUI_Ch0 through GUI_Ch4. Ids
                // without the placeholder gave five equal copies, which Distinct removed. An event
                // that yields no command headers counts as undefined.
                var headers = events.EventsCommands(Args("$blockNumber", "1"), id);
                Assert.True(headers.Length > 0, id + " is not defined");
                Assert.All(headers, header => Assert.Contains(header, help));
            }
        }

        [Fact]
        public void ReadsTheIdentityAndChecksItsVersion()
        {
            var idn = events.TriggerEvent("GUI_GetIDN", null, false)[0] as string;
            var checker = new Elvis.VersionChecker();
            checker.ValidDeviceVersions.Add("1.0");

            // The checker's message becomes the assertion message, so a failure shows why the
            // identity was rejected.
            Assert.True(checker.IsVersionValid(idn, out string message), message);
        }

        [Fact]
        public void SetsASettingAndReadsItBack()
        {
            // The external trigger links the generator, then copies $delay into $value for the delay event.
            events.TriggerEvent("GUI_Generator_ExternalTrigger", Args("$blockNumber", "3", "$trig", "DELA2", "$delay", "1500"));

            // In each ";:"-joined query the leading colon returns to the root, so every GEN3 path
            // is complete. The three replies come back joined by ";".
            Assert.Equal("EXT;DELA2;1500", communicator.SendCommand("GEN3:TRIG:MODE?;:GEN3:TRIG:LINK?;:GEN3:TRIG:DELA?", true));
            // A value holding its own key is expanded a bounded number of times.
            Assert.True(System.Threading.Tasks.Task.Run(() => events.EventsCommands(Args("$blockNumber", "1", "$value", "1$value"), "GUI_Out_Mode")).Wait(5000));
        }

        [Fact]
        public void ReadsCountsAndAHistogram()
        {
            events.TriggerEvent("GUI_BaseConfig");
            events.TriggerEvent("GUI_SetupBaseHistogramConfig", Args());
            events.TriggerEvent("GUI_Hist_Link", Args("$blockNumber", "1", "$start", "STAR", "$stop", "TSCO5"));
            events.TriggerEvent("GUI_Histo_Min", Args("$blockNumber", "1", "$value", "0"));
            events.TriggerEvent("GUI_Histo_Width", Args("$blockNumber", "1", "$value", "100"));
            events.TriggerEvent("GUI_Histo_Count", Args("$blockNumber", "1", "$value", "50"));
            events.TriggerEvent("GUI_Acqu_Time", Args("$value", "60000000000000"));
            events.TriggerEvent("GUI_Acqu_Start");
            Thread.Sleep(300);
            Assert.Equal("PLAYING", events.TriggerEvent("GUI_isAcquRunning")[0]);
            events.TriggerEvent("GUI_Acqu_Stop");
            events.TriggerEvent("GUI_SetAllIntegrationTimes", Args("$value", "100"));
            // Disabling input 2 is why its count below is 0.
            events.TriggerEvent("GUI_Ch2", Args("$value", "OFF"));

            var histogram = events.TriggerEvent("GUI_getDataHisto", Args("$blockNumber", "1"), true)[0] as List<long>;
            // Input 1 answers 1 ns after the start: the counts gather around bin 10 of 100 ps.
            Assert.Equal(50, histogram.Count);
            // With a minimum of 0 and a bin width of 100 ps, a 1000 ps delay falls in bin 1000 /
            // 100 = 10.
            Assert.Equal(10, histogram.IndexOf(histogram.Max()));
            // GUI_Acqu_Stop ended the acquisition, so the state now reads STOPPED.
            Assert.Equal("STOPPED", events.TriggerEvent("GUI_isAcquRunning")[0]);
            // One pulse each 100 us: 1000 in the last 100 ms, none on a disabled input.
            Assert.Equal(1000L, events.TriggerEvent("GUI_getStartCount", null, true)[0]);
            Assert.Equal(1000L, events.TriggerEvent("GUI_getInputCount", Args("$blockNumber", "1"), true)[0]);
            Assert.Equal(0L, events.TriggerEvent("GUI_getInputCount", Args("$blockNumber", "2"), true)[0]);
        }

        [Fact]
        public void LicenceCheckRefuses()
        {
            var info = InfoTransceiver.Instance;
            info.EventHandler = events;
            info.IsActive = true;

            LicenseChecker.CheckLicensing();
            LicenseChecker.CheckCommandsAvailability(info);

            Assert.False(info.CommandsAreLicensed);
            Assert.Equal("", info.GetIDN());
        }

        [Fact]
        public void ScpiLogRecordsEachUnmutedCommand()
        {
            // A fresh container holds only this test's commands.
            communicator.LogContainer = new LogContainer();
            var init = Args("$blockNumber", "2", "$pnum", "3", "$pper", "8000", "$pwid", "4000");

            events.TriggerEvent("GUI_Generator_Init", init);
            // Passing true mutes this call, so its three commands stay out of the log; only the
            // first call's three appear below.
            events.TriggerEvent("GUI_Generator_Init", init, true);
            events.TriggerEvent("GUI_Get_Lowres_Bin_Width");

            var log = communicator.LogContainer.Items.Cast<CollapsibleLogEntry>().ToList();
            Assert.Equal(new[] { "GEN2:PNUM 3", "GEN2:PPER 8000", "GEN2:PWID 4000", "DEV:RES:LOW:BWID?" }, log.Select(entry => entry.Message));
            // The query's reply is kept as the first child entry under the query's own log entry.
            Assert.Equal("100", log[3].Contents[0].Message);
        }

        [Fact]
        public void AnErrorReplyIsKeptAndFailsATypedParser()
        {
            // An accepted setting gives an empty result, while a refused one gives the device's
            // error text as the only element.
            Assert.Empty(events.TriggerEvent("GUI_Out_Mode", Args("$blockNumber", "1", "$value", "TTL")));
            var refused = events.TriggerEvent("GUI_Out_Mode", Args("$blockNumber", "1", "$value", "ECL"));

            Assert.StartsWith("ERROR", (string)Assert.Single(refused));
            // The device refuses block 9, and the typed count parser throws on the error text
            // instead of returning it.
            Assert.Throws<ParseException>(() => events.TriggerEvent("GUI_getInputCount", Args("$blockNumber", "9")));
        }

        [Fact]
        public void AnUnknownParserGivesTheReplyText()
        {
            var file = Path.GetTempFileName();
            // "hex" names no known parser, so the reply comes back as the text "1000" rather than
            // as a number.
            File.WriteAllText(file, "<events><event id='count'><scpi parser='hex'>STAR:COUN:INTE?</scpi></event></events>");
            try
            {
                Assert.Equal("1000", XmlParser.Extract(file, new EventHandler(communicator)).TriggerEvent("count")[0]);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
