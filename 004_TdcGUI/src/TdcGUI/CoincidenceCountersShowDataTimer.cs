/*
 * Refreshes the coincidence-counter view. Each refresh pops the counters gathered by the data
 * collector while holding its lock and appends them to the coincidence counters model. Clearing
 * resets those counters and empties every chart.
 */
using NationalInstruments.Controls;

namespace TdcGUI
{
    public class CoincidenceCountersShowDataTimer : ShowDataTimer
    {
        private CoincidenceCountersDataModel graphDataModel;

        /// <summary>
        /// Clear the graph's content
        /// </summary>
        public override void ClearVisual()
        {
            graphDataModel.ClearCounters();
            graphDataModel.ChartHisto.ForEach(chartHisto => {
                chartHisto.Clear();
            });
        }

        /// <summary>
        /// Refresh the graph with the actual counters
        /// </summary>
        public override void RefreshGraphsFromData()
        {
            try
            {
                // The whole collector is locked while popping, and the finally block releases it
                // even if PopCounters or AppendNewCounters throws.
                DataCollector.LockData(Lockable.All, LockMode.Lock);

                graphDataModel.AppendNewCounters(DataCollector.PopCounters());
            }
            finally
            {
                DataCollector.LockData(Lockable.All, LockMode.Unlock);
            }
        }

        public override MainWinDataModel MainWindowDataModel
        {
            set
            {
                base.MainWindowDataModel = value;
                // The counters model is taken from the assigned main window model, so this setter
                // must run before any refresh or clear.
                graphDataModel = value.CoincidenceCountersData;
            }
        }
    }
}
