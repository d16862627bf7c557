/*
 * Tags that label GUI exceptions; EmptyTag, value 0, is the tag TdcConnexionException passes.
 */
namespace TdcGUI
{
    public enum TdcGUIExcTag
    {
        EmptyTag,
        NullEnum,
        ArgOutOfRange,
        ThresholdOutOfRange,
        MPulsePnumberOutOfRange,
        HistoMinOrMaxIsNegative,
        RawAcquisitionErrors,
        ExternalTriggerIncompatibleWithClock
    }
}
