/*
 * Contract for one acquisition mode: lifecycle calls from Setup to Stop plus Save and Clear, with
 * write-only properties that supply the main window and data collector.
 */
namespace TdcGUI
{ 
    public interface IAcquisitionState
    {
        void                    Setup();
        void                    Start();
        void                    Acquire();
        void                    Stop();
        void                    Save();
        void                    Clear();

        /// <summary>
        /// The nullable result allows a third answer besides true and false.
        /// </summary>
        bool?               IsAcquisitionCompleted();

        MainWinTdc_Class    MainWindow          { set; }
        DataCollector       DataCollector       { set; }
        ShowDataTimer       ShowTimer           { get; }

        bool                IsRecordable        { get; }
    }
}
