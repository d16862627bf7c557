/*
 * Builds the tooltip text for a delay, picking one of three messages: the delay was coerced, a
 * given delay exceeds the safe limit, or a general warning.
 */
using Util;

namespace TdcGUI
{
    internal static class SafeDelayUtil
    {
        public static readonly int MaxEventPerSecond = 1000;
        /// <summary>
        /// Integer division of 1000 by 2 gives 500.
        /// </summary>
        public static readonly int MaxFrequency = MaxEventPerSecond / 2;

        public static string GetToolTip(bool delayCoerced, TimeDouble safeDelay, TimeDouble delay = null)
        {
            var message = "";
            if (delayCoerced)
            {
                message = $"To set a delay above {safeDelay}, disable the safe delays in the settings menu";
            }
            else if (delay != null && delay > safeDelay)
            {
                // For a 10 µs delay, 500 / 0.00001 s gives 50,000,000 Hz, which ToNearestUnit then
                // rescales.
                var maxFreq = (new TimeDouble(MaxFrequency / delay.TimeValueToAnotherUnit(TimeUnit.Sec), TimeUnit.Hertz)).ToNearestUnit();
                message = $"With this delay, ensure the signal stays below {maxFreq}";
            }
            else
            {
                // Reached when no delay is passed, or when the delay is at or below safeDelay.
                message = $"With a delay above {safeDelay}, ensure the signal stays below {MaxEventPerSecond} event/s";
            }

            return message;
        }
    }
}
