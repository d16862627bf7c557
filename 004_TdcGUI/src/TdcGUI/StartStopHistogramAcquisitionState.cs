/*
 * Start-stop histogram mode: after the shared setup, it pushes base configuration, links to the
 * raw transceiver and acquisition time through the start-stop transceiver. Start chooses the
 * timestamp channels, clears old histogram text, then pushes the acquisition start.
 */
namespace TdcGUI
{
    internal class StartStopHistogramAcquisitionState : HistogramAcquisitonState
    {
        /// <summary>
        /// This field hides the base class's field of the same name; MainWindow sets both to the
        /// start-stop transceiver.
        /// </summary>
        private new StartStopHistogramAcquisitionStateTransceiver histoTransceiver;

        public StartStopHistogramAcquisitionState()
        {
            ShowTimer = new StartStopHistrogramShowDataTimer();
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
            // The channels are chosen first because the base IsAcquisitionCompleted iterates
            // TimestampsChannelsToSave on the same transceiver.
            histoTransceiver.SetTimestampsChannelsToSave();
            base.Start();
            histoTransceiver.PushAcquisitionStart(rawTransceiver);
        }

        public override MainWinTdc_Class MainWindow
        {
            set
            {
                base.MainWindow = value;
                // Both fields get the same transceiver, so base methods such as Stop and
                // IsAcquisitionCompleted use it too.
                base.histoTransceiver = histoTransceiver = value.MainWinTransceiver.StartStopHistogramAcquisitionTransceiver;
            }
        }
    }                                   
}
