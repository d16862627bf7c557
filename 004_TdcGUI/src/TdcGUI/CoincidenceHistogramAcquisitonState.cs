/*
 * Extends the histogram acquisition state for coincidence histograms. Setup runs the base setup,
 * then pushes the base config, the input links and the acquisition time. Start chooses the
 * timestamp channels to save before the base start and sends the start command after it.
 */
namespace TdcGUI
{
    class CoincidenceHistogramAcquisitonState : HistogramAcquisitonState
    {
        /// <summary>
        /// Hides the base field with the coincidence transceiver type; the MainWindow setter
        /// assigns both fields, so base code and these overrides use the same transceiver.
        /// </summary>
        private new CoincidenceHistogramAcquisitionStateTransceiver histoTransceiver;

        public CoincidenceHistogramAcquisitonState()
        {
            ShowTimer = new CoincidenceHistrogramShowDataTimer();
        }

        public override void Setup()
        {
            base.Setup();

            histoTransceiver.PushBaseConfig();
            histoTransceiver.PushLinks(rawTransceiver);
            histoTransceiver.PushAcquisitionTime();
        }

        public override void Start()
        {
            histoTransceiver.SetTimestampsChannelsToSave();
            base.Start();
            histoTransceiver.PushAcquisitionStart(rawTransceiver);
        }

        public override MainWinTdc_Class MainWindow
        {
            set
            {
                base.MainWindow = value;
                base.histoTransceiver = histoTransceiver = value.MainWinTransceiver.CoincidenceHistogramAcquisitionTransceiver;
            }
        }

    }
}
