/*
 * Groups the main window's settings models into one serializable object. The constructor creates
 * eight sub-models but leaves the two NIGraph data models and the two cursor models for outside
 * code to assign. SetDefaultValues and ToString call into all twelve, so those four must be
 * assigned before either is called. ToString joins each part's text in a fixed order into one
 * readable dump.
 */
using System;
using System.Text;
using System.Windows;

namespace TdcGUI
{
    [Serializable]
    public class MainWinDataModel
    {
        /// <summary>
        /// Only these eight models are created here; the graph and cursor properties start null.
        /// </summary>
        public MainWinDataModel()
        {
            ChannelConfigData = new ChannelConfigDataModel();
            HistogramSettingsData = new HistogramSettingsDataModel();
            SavingOptionsData = new SavingOptionsDataModel();
            AcquisitionData = new AcquisitionDataModel();

            StartStopHistogramData = new StartStopHistogramDataModel();
            CoincidenceHistogramData = new CoincidenceHistogramDataModel();
            CoincidenceCountersData = new CoincidenceCountersDataModel();
            DelayPatternGeneratorData = new DelayPatternGeneratorDataModel();
        }

        public void SetDefaultValues()
        {
            ChannelConfigData.SetDefaultValues();
            // The histogram defaults come from that model's current resolution width. The default
            // range is 1 µs at low resolution and 10 ns at high resolution.
            HistogramSettingsData.SetDefaultValues();
            SavingOptionsData.SetDefaultValues();
            AcquisitionData.SetDefaultValues();

            StartStopHistogramData.SetDefaultValues();
            CoincidenceHistogramData.SetDefaultValues();

            CoincidenceCountersData.SetDefaultValues();
            DelayPatternGeneratorData.SetDefaultValues();

            // These four calls require the graph and cursor properties to be assigned already.
            StartStopHistogramNIGraphData.SetDefaultValues();
            CoincidenceHistogramNIGraphData.SetDefaultValues();

            StartStopHistogramCursorsData.SetDefaultValues();
            CoincidenceHistogramCursorsData.SetDefaultValues();
        }

        public override String ToString()
        {
            var tmp = new StringBuilder();
            tmp.AppendLine("*******************************");
            tmp.AppendLine("*********MainWinData***********");
            tmp.AppendLine("*******************************");
            tmp.AppendLine();
            tmp.AppendLine(ChannelConfigData.ToString());
            tmp.AppendLine();
            tmp.AppendLine(HistogramSettingsData.ToString());
            tmp.AppendLine();
            tmp.AppendLine(SavingOptionsData.ToString());
            tmp.AppendLine();
            tmp.AppendLine(AcquisitionData.ToString());
            tmp.AppendLine();
            tmp.AppendLine(StartStopHistogramData.ToString());
            tmp.AppendLine();
            tmp.AppendLine(CoincidenceHistogramData.ToString());
            tmp.AppendLine();
            tmp.AppendLine(CoincidenceCountersData.ToString());
            tmp.AppendLine();
            // The first seven parts are each followed by a blank line. From here on, parts use
            // Append plus one AppendLine, so they are separated by a single line break and the
            // last part has none.
            tmp.Append(DelayPatternGeneratorData.ToString());
            tmp.AppendLine();
            tmp.Append(StartStopHistogramNIGraphData.ToString());
            tmp.AppendLine();
            tmp.Append(CoincidenceHistogramNIGraphData.ToString());
            tmp.AppendLine();
            tmp.Append(StartStopHistogramCursorsData.ToString());
            tmp.AppendLine();
            tmp.Append(CoincidenceHistogramCursorsData.ToString());
            return tmp.ToString();
        }

        //========================================================================================= PROPERTIES
        public ChannelConfigDataModel ChannelConfigData { get; set; }
        public HistogramSettingsDataModel HistogramSettingsData { get; set; }
        public SavingOptionsDataModel SavingOptionsData { get; set; }
        public AcquisitionDataModel AcquisitionData { get; set; }

        public StartStopHistogramDataModel StartStopHistogramData { get; set; }
        public CoincidenceHistogramDataModel CoincidenceHistogramData { get; set; }
        public CoincidenceCountersDataModel CoincidenceCountersData { get; set; }
        public DelayPatternGeneratorDataModel DelayPatternGeneratorData { get; set; }

        /// <summary>
        /// Not created by the constructor; it must be assigned from outside before SetDefaultValues
        /// or ToString is used.
        /// </summary>
        public NIGraph.DataModel StartStopHistogramNIGraphData { get; set; }
        public NIGraph.DataModel CoincidenceHistogramNIGraphData { get; set; }
        public CursorsDataModel StartStopHistogramCursorsData { get; set; }

        /// <summary>
        /// Like the three properties above it, this is left null by the constructor.
        /// </summary>
        public CursorsDataModel CoincidenceHistogramCursorsData { get; set; }
    }
}
