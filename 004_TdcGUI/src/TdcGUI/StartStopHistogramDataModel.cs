/*
 * Extends the histogram settings with four per-chart lists for start/stop histograms:
 * autocorrelation flag, display flag, high- and low-resolution start channels, and stop channel.
 * It fills defaults, prints the lists, and stores them through GetObjectData and a matching
 * serialization constructor. StartChannels picks which start list applies, based on the current
 * resolution settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Windows;
using NLog;
using Util;

namespace TdcGUI
{
    [Serializable]
    public class StartStopHistogramDataModel : HistogramDataModel
    {
        #region Constructor
        public StartStopHistogramDataModel() : base()
        {
            // Property initializers run before this line, so ChartCount is 4, the size of each
            // list. The loops below rely on every list holding at least ChartCount items.
            ChartCount = IsHistogramDisplayed.Count;
        }
        #endregion

        #region Methods
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("---StartStopDataModel::---");
            sb.Append(base.ToString());
            for (var i = 0; i < ChartCount; i++)
            {
                sb.AppendLine($"[IsAutocorrelated{i + 1}: {IsAutocorrelated[i].NullableStructToString()}]");
                sb.AppendLine($"[IsHistogramDisplaed{i + 1}: {IsHistogramDisplayed[i].NullableStructToString()}]");
                sb.AppendLine($"[HiresStartChannels{i + 1}: {HiresStartChannels[i].NullableStructToString()}]");
                sb.AppendLine($"[StartChannels{i + 1}: {LowresStartChannels[i].NullableStructToString()}]");
                sb.AppendLine($"[StopChannels{i + 1}: {StopChannels[i].NullableStructToString()}]");
            }
            sb.Append("----------------------");
            return sb.ToString();
        }

        public override void SetDefaultValues()
        {
            base.SetDefaultValues();
            for (var i = 0; i < ChartCount; i++)
            {
                IsAutocorrelated[i] = false;
                // Only the first chart is displayed, and chart i stops on channel i + 1, so the
                // second chart uses stop channel 2.
                IsHistogramDisplayed[i] = i == 0;
                HiresStartChannels[i] = 1;
                LowresStartChannels[i] = 0;
                StopChannels[i] = i + 1;
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("IsAutocorrelated", IsAutocorrelated);
            // Some stored keys, such as IsHistogramDisplaed and StartChannels, differ from the
            // property names. They must match the keys read in the constructor below, or saved
            // settings will not load.
            info.AddValue("IsHistogramDisplaed", IsHistogramDisplayed);
            info.AddValue("HiresStartChannels", HiresStartChannels);
            info.AddValue("StartChannels", LowresStartChannels);
            info.AddValue("StopChannels", StopChannels);
        }

        protected StartStopHistogramDataModel(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Replaces the initialized lists with the saved ones, so their length comes from the
            // stored data.
            IsAutocorrelated = (List<bool?>) info.GetValue("IsAutocorrelated", typeof(List<bool?>));
            IsHistogramDisplayed = (List<bool?>) info.GetValue("IsHistogramDisplaed", typeof(List<bool?>));
            HiresStartChannels = (List<int?>) info.GetValue("HiresStartChannels", typeof(List<int?>));
            LowresStartChannels = (List<int?>) info.GetValue("StartChannels", typeof(List<int?>));
            StopChannels = (List<int?>) info.GetValue("StopChannels", typeof(List<int?>));
        }
        #endregion

        #region Properties
        /// <summary>
        ///     IsAutocorrelated is now a list, see IHistogramDataModel/HistogramDataModel
        /// </summary>
        public List<bool?> IsAutocorrelated { get; } = new List<bool?> { null, null, null, null };
        public List<bool?> IsHistogramDisplayed { get; } = new List<bool?> { null, null, null, null };
        public List<int?> HiresStartChannels { get; } = new List<int?> { null, null, null, null };
        public List<int?> LowresStartChannels { get; } = new List<int?> { null, null, null, null };
        public List<int?> StopChannels { get; } = new List<int?> { null, null, null, null };
        /// <summary>
        /// The high-resolution list is used only when resolution is HIGH and
        /// IsHiresAvailableOnStart is false. Otherwise the low-resolution list applies.
        /// </summary>
        public List<int?> StartChannels => application.SettingsWindow.SettingsDataModel.Resolution == ResolutionMode.HIGH && !application.MainTdcWindow.MainWinDataModel.AcquisitionData.IsHiresAvailableOnStart
            ? HiresStartChannels
            : LowresStartChannels;
        #endregion
    }
}
