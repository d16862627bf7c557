/*
 * Data models for a pulse generator. GeneratorDataModel creates one TriggerDataModel and passes
 * that same trigger to its clock, single-pulse and multi-pulse models. GenericGeneratorDataModel
 * holds pulse timing, pulse count and the allowed limits. Its Period is the trigger's
 * LegacyInternalPeriod, so every model built on one trigger reads the same period object. The
 * trigger keeps a link back to its generator so that its Mode setter can refuse an external
 * trigger while the pattern is CLOCK.
 */
using System;
using Util;

namespace TdcGUI
{
    [Serializable]
    public class GenericGeneratorDataModel : Notifier
    {
        /// <summary>
        /// Starts at 0, below PNUMBER_MIN, because the field is not set through the checking
        /// property.
        /// </summary>
        private long pulseNumber;

        /// <summary>
        /// Period has no setter of its own; it is changed through SetTime on the trigger's shared
        /// object.
        /// </summary>
        public TimeDouble Period { get => Trigger.LegacyInternalPeriod; }
        public TimeDouble PulsePeriod { get; } = new TimeDouble();
        public virtual TimeDouble PulseWidth { get; } = new TimeDouble();

        /// <summary>
        /// The limits are virtual so derived models can narrow or widen them.
        /// </summary>
        public virtual TimeDouble PERIOD_MIN { get; } = new TimeDouble(4, TimeUnit.NanoSec);
        public virtual TimeDouble PERIOD_MAX { get; } = new TimeDouble(1.844674407370955e7, TimeUnit.Sec);

        public virtual TimeDouble PPERIOD_MIN { get; } = new TimeDouble(4, TimeUnit.NanoSec);
        public virtual TimeDouble PPERIOD_MAX { get; } = new TimeDouble(1.844674407370955e7, TimeUnit.Sec);

        public virtual TimeDouble PWIDTH_MIN { get; } = new TimeDouble(4, TimeUnit.NanoSec);
        public virtual TimeDouble PWIDTH_MAX { get; } = new TimeDouble(1.844674407370955e7, TimeUnit.Sec);
        public virtual TimeDouble PWIDTH_DELTA { get; } = new TimeDouble(100, TimeUnit.PicoSec);

        public TriggerDataModel Trigger { get; }

        public GenericGeneratorDataModel(TriggerDataModel trigger) {
            Trigger = trigger;
        }

        public override string ToString()
        {
            return string.Format("Generator : [Period: {0} Pulse Width: {1} Pulse Number: {2} Pulse Period: {3}]",
                Period,
                PulseWidth,
                PulseNumber,
                PulsePeriod
            );
        }

        public void SetDefaultValues()
        {
            // This writes into the trigger's LegacyInternalPeriod. Trigger.SetDefaultValues,
            // called at the end, does not reset it.
            Period.SetTime(1, TimeUnit.MicroSec, TimeUnit.PicoSec);
            PulseWidth.SetTime(4, TimeUnit.NanoSec, TimeUnit.PicoSec);
            PulsePeriod.SetTime(8, TimeUnit.NanoSec, TimeUnit.PicoSec);
            // Goes through the checked setter; 3 lies within 1..65535.
            PulseNumber = 3;
            Trigger.SetDefaultValues();
        }

        public virtual long PulseNumber {
            get => pulseNumber;
            set {
                // Assigning the current value skips both the range check and the change event. For
                // example, assigning 0 to a new model does nothing, while assigning 70000 throws
                // with MPulsePnumberOutOfRange.
                if(value != pulseNumber)
                {
                    if (value < PNUMBER_MIN || value > PNUMBER_MAX)
                        throw new TdcGUIException(
                            string.Format("Pulse number must be between {0} and {1}", PNUMBER_MIN, PNUMBER_MAX),
                            TdcGUIExcTag.MPulsePnumberOutOfRange
                        );
                    pulseNumber = value;
                    OnPropertyChanged("PulseNumber");
                }
            }
        }
        /// <summary>
        /// 0 lies below PNUMBER_MIN, so this base setter rejects it unless a derived class changes
        /// the bounds or the setter.
        /// </summary>
        public int INF_PNUMBER { get => 0; }
        public virtual int PNUMBER_MIN { get => 1; }
        public virtual int PNUMBER_MAX { get => 65535; }
    };

    [Serializable]
    public class GeneratorDataModel
    {
        public GeneratorDataModel(int number) {
            Number = number;
            // The trigger is built first, with its back-reference set, so every pulse model below
            // receives the same trigger.
            Trigger = new TriggerDataModel { Generator = this };
            Clock = new ClockDataModel(Trigger);
            Spulse = new SPulseDataModel(Trigger);
            Mpulse = new MPulseDataModel(Trigger);
        }

        public void SetDefaultValues()
        {
            Clock.SetDefaultValues();
            Spulse.SetDefaultValues();
            Mpulse.SetDefaultValues();
            // The pattern is set last. Trigger defaults to INT mode, so this never conflicts with
            // the clock check in TriggerDataModel.Mode.
            PulsePattern = PulsePatternType.SPULSE;
        }

        public int Number { get; }
        public PulsePatternType? PulsePattern { get; set; }

        public ClockDataModel Clock { get; }
        public SPulseDataModel Spulse { get; }
        public MPulseDataModel Mpulse { get; }
        public TriggerDataModel Trigger { get; }
        public bool RequireForcedOutputPulse { get; internal set; }
    }

    [Serializable]
    public class TriggerDataModel
    {
        public void SetDefaultValues()
        {
            // Only delay, mode and source are reset; LegacyInternalPeriod keeps its value.
            Delay.SetTime(0, TimeUnit.PicoSec, TimeUnit.PicoSec);
            Mode = TriggerMode.INT;
            Source = SourceType.Start;
        }

        public TimeDouble LegacyInternalPeriod { get; } = new TimeDouble();
        public TimeDouble Delay { get; } = new TimeDouble();
        /// <summary>
        /// Set by the GeneratorDataModel constructor. On a standalone trigger it is null, and the
        /// ?. then lets EXT through.
        /// </summary>
        public GeneratorDataModel Generator { get; internal set; }
        public TriggerMode Mode
        {
            get;
            set
            {
                // A clock runs on its own period: it cannot wait for an external trigger.
                if (value == TriggerMode.EXT && Generator?.PulsePattern == PulsePatternType.CLOCK)
                    throw new TdcGUIException("External trigger is not available for a clock", TdcGUIExcTag.ExternalTriggerIncompatibleWithClock);
                // 'field' is the compiler-made backing store of this property, written only after
                // the clock check passes.
                field = value;
            }
        }
        public SourceType? Source { get; set; }
        /// <summary>
        /// Turns Source into the command token sent for the trigger source: Start becomes "STAR",
        /// and Input1–Input4 become "DELA1"–"DELA4".
        /// </summary>
        public string ScpiSource
        {
            get
            {
                if (Source.HasValue)
                {
                    switch (Source.Value)
                    {
                        case SourceType.Start: return "STAR";
                        case SourceType.Input1: return "DELA1";
                        case SourceType.Input2: return "DELA2";
                        case SourceType.Input3: return "DELA3";
                        case SourceType.Input4: return "DELA4";
                    }
                }

                // Reached when Source is null or holds a value outside the five cases above.
                throw new TdcGUIException("Unknown trigger source", TdcGUIExcTag.EmptyTag);
            }
        }
    }
}
