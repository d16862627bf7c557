/*
 * Drives the input, live-rate, histogram and acquisition features by triggering named events on
 * the shared handler and reading the device back with SCPI queries. Transceivers first go through
 * Refused, which asserts that the licence check disables them, so their PushAll sends nothing and
 * any value read afterwards is the device default or one set by an event. Event arguments are
 * passed as $-prefixed names, each followed by its value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TdcGUI;
using Util;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The input, live-rate, histogram and acquisition jobs: their transceivers refuse behind the licence check, so
    /// each job is followed through the events they trigger to the instrument stand-in.
    /// </summary>
    public class ProgramBTests : DeviceSession
    {
        /// <summary>
        /// Compound queries joined with ;: answer in order, separated by ;.
        /// </summary>
        private string Ask(string query) => communicator.SendCommand(query, true);

        /// <summary>
        /// Wires the transceiver to the shared events, activates it, asserts that the licence check
        /// refuses it and returns it so a call such as PushAll can follow.
        /// </summary>
        private T Refused<T>(T transceiver) where T : IBaseTransceiver
        {
            transceiver.EventHandler = events;
            transceiver.IsActive = true;
            LicenseChecker.CheckCommandsAvailability(transceiver);
            Assert.False(transceiver.CommandsAreLicensed);
            return transceiver;
        }

        /// <summary>
        /// The first result of GUI_getDataHisto is the list of bin counts for the given histogram
        /// block.
        /// </summary>
        private List<long> Histogram(int block) => (List<long>)events.TriggerEvent("GUI_getDataHisto", Args("$blockNumber", block.ToString()), true)[0];

        /// <summary>
        /// The acquisition time is in picoseconds: 60000000000000 ps is 60 s, far beyond the sleep,
        /// so GUI_Acqu_Stop ends the run rather than the timer.
        /// </summary>
        private void Acquire(int ms)
        {
            events.TriggerEvent("GUI_BaseConfig");
            events.TriggerEvent("GUI_SetupBaseHistogramConfig", Args());
            events.TriggerEvent("GUI_Acqu_Time", Args("$value", "60000000000000"));
            events.TriggerEvent("GUI_Acqu_Start");
            Thread.Sleep(ms);
            events.TriggerEvent("GUI_Acqu_Stop");
        }

        [Fact]
        public void InputChannels()
        {
            var model = new InputDataModel(2);
            model.SetDefaultValues();
            // The refused push leaves the device at its defaults, ON and FALL.
            Refused(new InputTransceiver(2) { InputDataModel = model }).PushAll();
            Assert.Equal("ON;FALL", Ask("INPU2:ENAB?;:INPU2:EDGE?"));
            // 2500 is rejected with the ThresholdOutOfRange tag, and the model keeps its previous
            // value of 1000.
            Assert.Equal(TdcGUIExcTag.ThresholdOutOfRange, Assert.Throws<TdcGUIException>(() => model.Threshold = 2500).Tag);
            Assert.Equal(1000, model.Threshold);

            events.TriggerEvent("GUI_Ch2", Args("$value", "OFF"));
            events.TriggerEvent("GUI_Ch2_Thre", Args("$value", "1000"));
            events.TriggerEvent("GUI_Ch2_Edge", Args("$value", "RISI"));
            events.TriggerEvent("GUI_SetInputDelay", Args("$blockNumber", "2", "$value", "1500"));
            events.TriggerEvent("GUI_SetInputShaped", Args("$blockNumber", "2"));
            events.TriggerEvent("GUI_SetStartDelay", Args("$value", "300"));

            // GUI_SetInputShaped takes no value and turns shaping ON; every other answer is the
            // value its event sent.
            Assert.Equal("OFF;1000;RISI;1500;ON;300", Ask("INPU2:ENAB?;:INPU2:THRE?;:INPU2:EDGE?;:DELA2:VAL?;:INPU2:SHAP?;:STAR:DELA?"));
        }

        [Fact]
        public void LiveRatesAndInputWarnings()
        {
            // Refused retrieval transceivers return 0 without asking the device.
            Assert.Equal(0, Refused(new InputCountRetrievalTransceiver(1)).GetInputCounts());
            Assert.Equal(0, Refused(new InputErrorRetrievalTransceiver(0)).GetInputError());

            Assert.False((bool)events.TriggerEvent("GUI_Get_DNL_Warning", null, true)[0]);
            Assert.Equal(0L, events.TriggerEvent("GUI_getStartError", Args(), true)[0]);

            // Without the internal clock the inputs count no events and a calibration fails: the inputs then
            // report error code 1 (bad calibration) until it is cleared after a calibration that succeeds.
            events.TriggerEvent("GUI_Sync", Args("$value", "EXT"));
            events.TriggerEvent("GUI_Recalibrate");
            // Gives the failed calibration time to finish before the counts and error are read.
            Thread.Sleep(300);
            Assert.Equal(0L, events.TriggerEvent("GUI_getInputCount", Args("$blockNumber", "1"), true)[0]);
            Assert.Equal(1L, events.TriggerEvent("GUI_getStartError", Args(), true)[0]);
            events.TriggerEvent("GUI_Sync", Args("$value", "INT"));
            events.TriggerEvent("GUI_Recalibrate");
            // Clearing only after the INT recalibration, which succeeds, brings the error back to
            // 0.
            events.TriggerEvent("GUI_clearStartError", Args(), true);

            Assert.Equal(0L, events.TriggerEvent("GUI_getStartError", Args(), true)[0]);
        }

        [Fact]
        public void HistogramSettings()
        {
            var settings = new HistogramSettingsDataModel();
            settings.SetDefaultValues();
            Refused(new HistogramSettingsTransceiver { HistogramSettingsDataModel = settings }).PushAll();
            // The device keeps its own bin count of 100 because the push was refused, while the
            // model defaults to 10000.
            Assert.Equal("100", Ask("HIST1:BCOU?"));
            // 10000 bins of the 100 ps resolution; the resolution in use follows the mode.
            Assert.Equal(10000, settings.BinCount);
            // 10000 bins of 100 ps: 10000 × 100 = 1,000,000 ps.
            Assert.Equal(1_000_000, settings.Max.TimeValueToPicoseconds());
            // Resolutions is reached through the type, so writing the device's high-resolution bin
            // width there affects every model that uses ResolutionMode.HIGH; the device reports 20
            // ps here.
            HistogramSettingsDataModel.Resolutions[ResolutionMode.HIGH].SetTime((long)events.TriggerEvent("GUI_Get_Highres_Bin_Width")[0], TimeUnit.PicoSec, TimeUnit.PicoSec);
            settings.ResolutionMode = ResolutionMode.HIGH;
            Assert.Equal(20, settings.ResolutionBinWidth.TimeValueToPicoseconds());

            // Blocks 1 and 4 both get minimum 0, bin width 20 and 10000 bins.
            foreach (var block in new[] { "1", "4" })
            {
                events.TriggerEvent("GUI_Histo_Min", Args("$blockNumber", block, "$value", "0"));
                events.TriggerEvent("GUI_Histo_Width", Args("$blockNumber", block, "$value", "20"));
                events.TriggerEvent("GUI_Histo_Count", Args("$blockNumber", block, "$value", "10000"));
            }

            Assert.Equal("0;20;10000", Ask("HIST4:MIN?;:HIST4:BWID?;:HIST4:BCOU?"));
            Assert.Equal(10000, Histogram(1).Count);
        }

        [Fact]
        public void AcquisitionEndsAfterItsTimeAndClears()
        {
            var acquisition = new AcquisitionDataModel();
            acquisition.SetDefaultValues();
            // The default acquisition time of 1e12 ps is 1 s.
            Assert.Equal(1e12, acquisition.AcquisitionTime.TimeValueToPicoseconds());
            events.TriggerEvent("GUI_BaseConfig");
            events.TriggerEvent("GUI_SetupBaseHistogramConfig", Args());

            // 200 ms: one pulse each 100 us reaches histogram 1 (start to input 1).
            events.TriggerEvent("GUI_Acqu_Time", Args("$value", "200000000000"));
            events.TriggerEvent("GUI_Acqu_Start");
            Assert.Equal("PLAYING", events.TriggerEvent("GUI_isAcquRunning")[0]);
            Thread.Sleep(500);
            // 500 ms is well past the 200 ms run, so the acquisition has ended by itself.
            Assert.Equal("STOPPED", events.TriggerEvent("GUI_isAcquRunning")[0]);
            // 200 ms at one pulse each 100 µs is 2000 pulses; one either way allows for the pulses
            // at the run's edges.
            Assert.InRange(Histogram(1).Sum(), 1999, 2001);
            events.TriggerEvent("GUI_Acqu_Clear");

            Assert.All(Histogram(1), count => Assert.Equal(0, count));
        }

        [Fact]
        public void StartStopHistogramBetweenTwoInputs()
        {
            // Input n is linked as TSCO(4+n); input 3 is delayed by 2050 ps.
            events.TriggerEvent("GUI_SetInputDelay", Args("$blockNumber", "3", "$value", "2050"));
            // Histogram 2 starts on input 1 (TSCO5) and stops on input 3 (TSCO7).
            events.TriggerEvent("GUI_Hist_Link", Args("$blockNumber", "2", "$start", "TSCO5", "$stop", "TSCO7"));
            Acquire(300);

            var histogram = Histogram(2);
            // With 100 ps bins, 2050 ps falls in bin 20, which covers 2000–2100 ps.
            Assert.Equal(20, histogram.IndexOf(histogram.Max()));
        }

        [Fact]
        public void CoincidenceHistogramPairMeasuresBothDirections()
        {
            // A pair links two histograms with start and stop swapped; input 2 comes 550 ps after input 1.
            events.TriggerEvent("GUI_SetInputDelay", Args("$blockNumber", "2", "$value", "550"));
            events.TriggerEvent("GUI_Hist_Link", Args("$blockNumber", "3", "$start", "TSCO5", "$stop", "TSCO6"));
            events.TriggerEvent("GUI_Hist_Link", Args("$blockNumber", "4", "$start", "TSCO6", "$stop", "TSCO5"));
            Acquire(300);

            var forward = Histogram(3);
            // 550 ps falls in bin 5, which covers 500–600 ps.
            Assert.Equal(5, forward.IndexOf(forward.Max()));
            // The swapped histogram 4 stays empty, its stop input coming before its start.
            Assert.Equal(0, Histogram(4).Sum());
        }
    }
}
