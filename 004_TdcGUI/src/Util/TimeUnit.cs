/*
 * Units for time and frequency values, each with a Description holding its short symbol, such as
 * "ns" for NanoSec. The leading Null has no symbol and value 0.
 */
using System.ComponentModel;

namespace Util
{
    public enum TimeUnit
    {
        Null,
        [Description("ps")]
        PicoSec,
        [Description("ns")]
        NanoSec,
        [Description("µs")]
        MicroSec,
        [Description("ms")]
        MilliSec,
        [Description("s")]
        Sec,
        /// <summary>
        /// "m" belongs to Min, not MilliSec, which uses "ms".
        /// </summary>
        [Description("m")]
        Min,
        [Description("h")]
        Hour,
        [Description("Hz")]
        Hertz,
        [Description("kHz")]
        KiloHertz,
        [Description("MHz")]
        MegaHertz,
        [Description("GHz")]
        GigaHertz
    }
    }
