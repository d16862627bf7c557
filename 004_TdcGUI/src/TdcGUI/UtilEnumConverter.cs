/*
 * Declares two selector enums, each with a leading Null of value 0, for range bounds and
 * time-double conversion targets.
 */
using TdcGUI.src.TdcGUI.Exceptions;
using Util;

namespace TdcGUI
{
    public enum ConverterModeIRange
    {
        Null,
        Min,
        Max
    }

    public enum ConverterModeTimeDouble
    {
        Null,
        FromTimeDoubleToTimeBaseStr,
        FromTimeDoubleToTimeUnitStr,
        FromTimeDoubleToTimeValueStr
    }
}
