using System;
using System.Text;
using Util;

namespace TdcGUI
{
    /// <summary>
    /// Class that collect all the data regarding the Settings Window
    /// </summary>
    [Serializable]
    public class SettingsDataModel
    {
        private ResolutionMode? resolution;
        private bool? safeMode;
        /// <summary>
        /// Event handlers are kept out of binary serialization, so a deserialized instance starts
        /// with no subscribers.
        /// </summary>
        [field: NonSerialized] public event EventHandler ResolutionChanged;
        [field: NonSerialized] public event EventHandler SafeModeChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsDataModel"/> class.
        /// </summary>
        public SettingsDataModel()
        {
        }

        /// <summary>
        /// Write the data of this class in a string. <br/>
        /// Mainly used for <see cref="Logger"/>.
        /// </summary>
        /// <returns>A string formatted with all the data of this class.</returns>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("*******************************");
            stringBuilder.AppendLine("********SettingWinData*********");
            stringBuilder.AppendLine("*******************************");
            // Only this line ends with a newline, so Resolution and SafeMode share the last line
            // of the output.
            stringBuilder.AppendLine("[SyncMode:   " + Sync.NullableStructToString() + "]");
            stringBuilder.Append("[Resolution: " + Resolution.NullableStructToString() + "]");
            stringBuilder.Append("[SafeMode: " + SafeDelays.NullableStructToString() + "]");

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Set the default values that could be used in software. <br/>
        /// This method is needed to no pass <c>nulls</c> to the WG and so to avoid crashes.
        /// </summary>
        public void SetDefaultValues()
        {
            // Sync raises no event, unlike Resolution and SafeDelays below.
            Sync = SyncMode.IN;
            Resolution = ResolutionMode.LOW;
            SafeDelays = true;
        }

        /// <summary>
        /// Gets or sets the sync mode: <see cref="SyncMode"/>.
        /// </summary>
        /// <value>
        /// The sync.
        /// </value>
        public SyncMode? Sync { get; set; }

        /// <summary>
        /// Gets or sets the resolution mode: <see cref="ResolutionMode"/>.
        /// </summary>
        /// <value>
        /// The resolution.
        /// </value>
        public ResolutionMode? Resolution
        {
            get => resolution;
            set
            {
                // The event fires only on a real change, so setting the same value again,
                // including null to null, stays silent.
                if (resolution != value)
                {
                    resolution = value;
                    ResolutionChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [safe delays].
        ///  <c>true</c> if there are SafeDelays; otherwise, <c>false</c>
        /// </summary>
        /// <value>
        /// <c>null</c> if the value is not valid.
        /// <br/><c>true</c> if there are SafeDelays;
        /// <br/><c>false</c> if there are not SafeDelays;
        /// </value>
        public bool? SafeDelays
        {
            get => safeMode;
            set
            {
                // Same change-only rule as Resolution: no event when the value is unchanged.
                if (safeMode != value)
                {
                    safeMode = value;
                    SafeModeChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
