/*
 * Holds the histogram range settings (minimum, maximum, bin width, bin count, refresh time) plus a
 * resolution mode that picks the bin width used for the defaults. The constructor builds a static
 * table of low and high resolution widths. It hooks each entry's change event, so a change to the
 * current mode's width is copied into ResolutionBinWidth. SetDefaultValues derives its range from
 * that width, so ResolutionMode must be set first; the constructor does this last. SetMinMaxWidth
 * writes the range and raises property change notices, and SetRefreshTime raises
 * RefreshTimeChanged.
 */
using NationalInstruments.Restricted;
using Util;
using System;
using System.Text;
using System.Collections.Generic;

namespace TdcGUI
{
    public enum ResolutionMode { LOW, HIGH }

    [Serializable]
    public class HistogramSettingsDataModel : Notifier
    {
        public static TimeDouble MAX_BIN_WIDTH { get; private set; } = new TimeDouble(1, TimeUnit.MilliSec);

        /// <summary>
        /// MAX_BIN_COUNT is a const, so it already has its value when this initializer runs. The
        /// largest range is 1 ms times 16384 bins.
        /// </summary>
        public static TimeDouble MAX_MAX { get; private set; } = MAX_BIN_WIDTH * MAX_BIN_COUNT;
        public static TimeDouble MIN_MIN { get; private set; } = new TimeDouble(0, TimeUnit.PicoSec);

        public static TimeDouble MIN_MAX { get; private set; } = new TimeDouble(1, TimeUnit.MilliSec);

        public const long MAX_TOTAL_BIN_COUNT = 65536; //== 2^16
        public const long MAX_BIN_COUNT = 16384; //==2^14
        public const long MIN_BIN_COUNT = 1;

        [field: NonSerialized]
        public event EventHandler RefreshTimeChanged;

        /// <summary>
        /// Backing field for ResolutionMode. Writing this field directly skips the update of
        /// ResolutionBinWidth.
        /// </summary>
        public ResolutionMode resolutionMode;

        [field: NonSerialized]
        public static IReadOnlyDictionary<ResolutionMode, TimeDouble> Resolutions { get; private set; }

        public HistogramSettingsDataModel()
        {
            Min = new TimeDouble();
            Max = new TimeDouble();
            BinWidth = new TimeDouble();
            // Stays RefreshTime.Null until SetDefaultValues or SetRefreshTime runs.
            RefreshTime = RefreshTime.Null;
            ResolutionBinWidth = new TimeDouble();

            TimeDouble lowResolution = new TimeDouble(100, TimeUnit.PicoSec);
            TimeDouble highResolution = new TimeDouble(1, TimeUnit.PicoSec);

            // The table is static, so each new instance replaces it for all instances and hooks
            // its own handlers onto the new entries.
            Resolutions = new Dictionary<ResolutionMode, TimeDouble>()
            {
                { ResolutionMode.LOW,  lowResolution },
                { ResolutionMode.HIGH,  highResolution  }
            };

            // A handler only acts when its entry belongs to the current mode, so editing the other
            // mode's width leaves ResolutionBinWidth unchanged.
            Resolutions.SafeForEach(resolution => resolution.Value.TimeValueChanged += (o, a) =>
            {
                if (ResolutionMode == resolution.Key)
                    UpdateResolutionBinWidth();
            });

            // Set through the property so ResolutionBinWidth gets the 100 ps low resolution width.
            // This must come after the table is built, because the setter reads from it.
            ResolutionMode = ResolutionMode.LOW;
        }

        private void UpdateResolutionBinWidth()
        {
            ResolutionBinWidth.SetTime(Resolutions[ResolutionMode]);
        }

        //=========================================================================
        public void SetMinMaxWidth(TimeDouble min, TimeDouble max, TimeDouble binWidth, int binCount)
        {
            AssertMinMaxWidth(min, max, binWidth, binCount);

            // The values are written into the existing TimeDouble objects, so holders of Min, Max
            // or BinWidth see the new values.
            Min.SetTime(min.TimeValue.Value, min.TimeUnit, TimeUnit.PicoSec);
            Max.SetTime(max.TimeValue.Value, max.TimeUnit, TimeUnit.PicoSec);
            BinWidth.SetTime(binWidth.TimeValue.Value, binWidth.TimeUnit, TimeUnit.PicoSec);
            BinCount = binCount;

            // Notices are raised only after all four values are written, so a listener reads a
            // consistent set.
            OnPropertyChanged(nameof(Min));
            OnPropertyChanged(nameof(Max));
            OnPropertyChanged(nameof(BinWidth));
            OnPropertyChanged(nameof(BinCount));
        }

        //=========================================================================
        public void SetDefaultValues()
        {
            TimeDouble defaultMin = new TimeDouble();
            TimeDouble defaultMax = new TimeDouble();
            TimeDouble defaultWidth = new TimeDouble();

            defaultMin.SetTime(0, TimeUnit.PicoSec, TimeUnit.PicoSec);
            // At low resolution, 10000 × 100 ps = 1,000,000 ps, divided by 1000 gives 1000 ns. At
            // high resolution, 10000 × 1 ps gives 10 ns.
            defaultMax.SetTime((10000d * ResolutionBinWidth).TimeValueToPicoseconds() / 1000, TimeUnit.NanoSec, TimeUnit.PicoSec);
            defaultWidth.SetTime(ResolutionBinWidth);

            // At low resolution, (1000 ns − 0) / 100 ps gives 10000 bins. The cast drops any
            // fractional bin.
            SetMinMaxWidth(defaultMin, defaultMax, defaultWidth, (int)((defaultMax - defaultMin) / defaultWidth));
            SetRefreshTime(RefreshTime.ZeroPointOneSecond);

        }
        //=========================================================================
        public override String ToString()
        {
            var builder = new StringBuilder();
            builder.AppendLine("---HistogramSettings::---");
            builder.AppendLine($"[Min: {Min}]");
            builder.AppendLine($"[Max: {Max}]");
            builder.AppendLine($"[BinWidth: {BinWidth}]");
            builder.AppendLine($"[BinCount: {UtilFunctions.NullableStructToString(BinCount)}]");
            builder.AppendLine($"[RefreshTime: {RefreshTime}]");
            builder.Append("-------------------------");
            return builder.ToString();
        }

        //========================================================================================= 
        public void SetRefreshTime(RefreshTime refreshTime)
        {
            this.RefreshTime = refreshTime;
            // Listeners are told after the new value is stored, so they can read RefreshTime from
            // the sender.
            RefreshTimeChanged?.Invoke(this, EventArgs.Empty);
        }

        //========================================================================================= PRIVATE METHODS
        private void AssertMinMaxWidth(TimeDouble min, TimeDouble max, TimeDouble binWidth, int binCount)
        {
            var timeBase = max - min;
        }

        //========================================================================================= PROPERTIES
        public TimeDouble Min { get; private set; }
        public TimeDouble Max { get; private set; }
        public TimeDouble BinWidth { get; private set; }
        /// <summary>
        /// Null until SetMinMaxWidth runs or a caller sets it. ToString prints it through a helper
        /// that accepts null.
        /// </summary>
        public Int32? BinCount { get; set; }
        public RefreshTime RefreshTime { get; private set; }
        public TimeDouble ResolutionBinWidth { get; private set; }
        public ResolutionMode ResolutionMode
        {
            get => resolutionMode;
            set
            {
                // The field is stored first because UpdateResolutionBinWidth looks up the table by
                // the stored mode.
                resolutionMode = value;
                UpdateResolutionBinWidth();
            }
        }
    }
}
