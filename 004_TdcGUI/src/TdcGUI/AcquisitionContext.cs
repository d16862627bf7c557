/*
 * Routes acquisition commands to one of three mode-specific state objects, chosen by State, while
 * also implementing IAcquisitionState itself. Every command (Setup, Start, Acquire, Clear, Stop,
 * Save) is forwarded to the state object for the current State. Changing State stops a running
 * acquisition and runs Setup on the newly selected state. Start and Stop keep IsAcquisitionRunning
 * in step and raise IsAcquisitionRunningChanged when it flips. The data collector, main window and
 * data model are pushed into all three states through write-only properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace TdcGUI
{
    public class AcquisitionContext : IAcquisitionState
    {
        /// <summary>
        /// Each mode's state object is created once here and reused for every later switch back to
        /// that mode.
        /// </summary>
        readonly Dictionary<AcquisitionContextState, IAcquisitionState> acquisitionStatesTable;

        AcquisitionContextState state;

        public AcquisitionContext()
        {
            acquisitionStatesTable = new Dictionary<AcquisitionContextState, IAcquisitionState>
            {
                 {AcquisitionContextState.StartStopHistogram, new StartStopHistogramAcquisitionState() },
                 {AcquisitionContextState.CoincidenceHistogram, new CoincidenceHistogramAcquisitonState() },
                 {AcquisitionContextState.CoincidenceCounters, new CoincidenceCountersAcquisitonState() },
            };
        }

        public void Setup()
        {
            // A running acquisition is stopped first, so the flag is cleared before the state is
            // set up again.
            if (IsAcquisitionRunning)
            {
                Stop();
            }

            AcquisitionState.Setup();
        }

        public void Start()
        {
            AcquisitionState.Start();

            // The flag is set only after the state's Start returns; if Start throws,
            // IsAcquisitionRunning stays false.
            IsAcquisitionRunning = true;
        }

        public void Acquire()
        {
            AcquisitionState.Acquire();
        }
        public void Clear()
        {
            AcquisitionState.Clear();
        }

        public void Stop()
        {
            // The flag is cleared before the state's Stop runs, so listeners see not-running even
            // if Stop throws.
            IsAcquisitionRunning = false;

            AcquisitionState.Stop();
        }

        public void Save()
        {
            AcquisitionState.Save();
        }

        public void Show()
        {
            AcquisitionState.ShowTimer.RefreshGraphsFromData();
        }
        /// <summary>
        /// Refreshes graphs for the given mode without changing State; a key missing from the table
        /// throws KeyNotFoundException.
        /// </summary>
        public void Show(AcquisitionContextState state)
        {
            acquisitionStatesTable[state].ShowTimer.RefreshGraphsFromData();
        }

        /// <summary>
        /// Looked up on every access, so it always follows the current State.
        /// </summary>
        IAcquisitionState AcquisitionState => acquisitionStatesTable[State];
        public AcquisitionContextState State
        {
            get => state;
            set
            {
                // Assigning the current mode again does nothing, so there is no stop and no
                // repeated Setup.
                if (state == value)
                {
                    return;
                }

                if (IsAcquisitionRunning)
                {
                    Stop();
                }

                state = value;

                AcquisitionState.Setup();
            }
        }

        public event EventHandler IsAcquisitionRunningChanged;
        bool isAcquisitionRunning;
        public bool IsAcquisitionRunning
        {
            get => isAcquisitionRunning;
            private set
            {
                // Raised only on a real change, with a null sender.
                if (isAcquisitionRunning != value)
                {
                    isAcquisitionRunning = value;

                    IsAcquisitionRunningChanged.Invoke(null, new EventArgs());
                }
            }
        }

        public bool? IsAcquisitionCompleted() => AcquisitionState.IsAcquisitionCompleted();

        public ShowDataTimer ShowTimer => AcquisitionState.ShowTimer;
        /// <summary>
        /// Write-only broadcast: every mode's timer receives the same data model, collector and
        /// window through these setters.
        /// </summary>
        public MainWinDataModel MainWindowDataModel { set => acquisitionStatesTable.Values.ToList().ForEach(state => state.ShowTimer.MainWindowDataModel = value); }
        public DataCollector DataCollector { set => acquisitionStatesTable.Values.ToList().ForEach(state => state.DataCollector = value); }
        public MainWinTdc_Class MainWindow { set => acquisitionStatesTable.Values.ToList().ForEach(state => state.MainWindow = value); }

        public bool IsRecordable => AcquisitionState.IsRecordable;
        public IReadOnlyDictionary<AcquisitionContextState, IAcquisitionState> States => acquisitionStatesTable;
    }
}
