/*
 * Declares the enumerations shared across the GUI for sync, trigger, edge and voltage choices,
 * file saving, locking, refresh timing and calibration status. Several enums carry
 * System.ComponentModel Description attributes, which give display text apart from the member
 * name, so Counter.Coincidence12 is labelled "1/2". Several enums also start with a Null member;
 * as the first member it has value 0, so a default-initialized field of that type holds Null.
 */
using System.ComponentModel;

namespace TdcGUI
{
    public enum SyncMode 
    { IN, OUT }

    public enum TimestampsFormat 
    { Null, Text, Binary }

    public enum StatusBarBehavior
    { Fade, Stay }

    /// <summary>
    /// Auto is the first member, so it has value 0 and is the default of an unset field; every
    /// Description here matches its member name.
    /// </summary>
    public enum CounterRounding
    {
        [Description("Auto")]
        Auto,
        [Description("None")]
        None,
        [Description("Kilo")]
        Kilo,
        [Description("Mega")]
        Mega,
        [Description("Giga")]
        Giga
    }

    public enum SaveMode
    { Null, FileOverwrite, FileAppend, FileWithDate, FileWithCounter }

    public enum LockMode
    { Null, Lock, Unlock }

    public enum Lockable
    { Null, Histo, Centervalues, All }

    public enum TriggerMode
    { INT, EXT }

    public enum RefreshTime
    { Null, ZeroPointOneSecond, ZeroPointFiveSecond, OneSecond, FromAcquTime }

    public enum EdgeType
    { Null, RISING, FALLING }

    public enum VoltageType
    {
        [Description("NIM")]
        NIM,
        [Description("TTL")]
        TTL
    }

    /// <summary>
    /// Sixteen members: Start, the four inputs, then every coincidence of two (six), three (four)
    /// and all four inputs, each labelled by its input numbers joined with slashes.
    /// </summary>
    public enum Counter
    {
        [Description("Start")]
        Start,
        [Description("1")]
        Input1,
        [Description("2")]
        Input2,
        [Description("3")]
        Input3,
        [Description("4")]
        Input4,
        [Description("1/2")]
        Coincidence12,
        [Description("1/3")]
        Coincidence13,
        [Description("1/4")]
        Coincidence14,
        [Description("2/3")]
        Coincidence23,
        [Description("2/4")]
        Coincidence24,
        [Description("3/4")]
        Coincidence34,
        [Description("1/2/3")]
        Coincidence123,
        [Description("1/2/4")]
        Coincidence124,
        [Description("1/3/4")]
        Coincidence134,
        [Description("2/3/4")]
        Coincidence234,
        [Description("1/2/3/4")]
        Coincidence1234
    }
    /// <summary>
    /// The labels spell out "Input 1" where Counter uses just "1".
    /// </summary>
    public enum SourceType
    {
        [Description("Start")]
        Start,
        [Description("Input 1")]
        Input1,
        [Description("Input 2")]
        Input2,
        [Description("Input 3")]
        Input3,
        [Description("Input 4")]
        Input4
    }
    public enum OutputSource
    {
        [Description("Generator 1")]
        Generator1,
        [Description("Generator 2")]
        Generator2,
        [Description("Generator 3")]
        Generator3,
        [Description("Generator 4")]
        Generator4
    }
    public enum AcquisitionContextState
    {
        StartStopHistogram,
        CoincidenceHistogram,
        CoincidenceCounters
    }
    public enum PulsePatternType
    {
        [Description("CLOCK")]
        CLOCK,
        [Description("SPULSE")]
        SPULSE,
        [Description("MPULSE")]
        MPULSE
    }
    public enum CalibrationStatus
    {
        None,
        Unknown,
        Running,
        Success,
        Failure
    }
}
