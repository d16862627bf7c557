using System;
using System.ComponentModel;

namespace Util
{
    /// <summary>
    /// A time (or frequency) value with its unit, and the base unit that sets how many decimals it
    /// shows. A TimeDouble without a value is invalid: it stands for "no limit" in a TimeTextBox.
    /// Comparisons and arithmetic go through picoseconds.
    /// </summary>
    [Serializable]
    public class TimeDouble
    {
        /// <summary>Raised before a new value is taken; handlers may edit NewTime or cancel.</summary>
        [field: NonSerialized]
        public event EventHandler<TimeDoubleChangingEventArgs> TimeValueChanging;

        /// <summary>Raised after the value or unit changed; the sender is this TimeDouble.</summary>
        [field: NonSerialized]
        public event EventHandler TimeValueChanged;

        public TimeDouble()
        {
        }

        public TimeDouble(double value, TimeUnit unit, TimeUnit baseUnit = TimeUnit.PicoSec)
        {
            TimeValue = value;
            TimeUnit = unit;
            BaseUnit = baseUnit;
        }

        public TimeDouble(TimeDouble time)
        {
            TimeValue = time.TimeValue;
            TimeUnit = time.TimeUnit;
            BaseUnit = time.BaseUnit;
        }

        public double? TimeValue { get; private set; }

        public TimeUnit TimeUnit { get; private set; }

        public TimeUnit BaseUnit { get; private set; } = TimeUnit.PicoSec;

        public bool IsValid()
        {
            return TimeValue.HasValue;
        }

        public void SetTime(TimeDouble time)
        {
            SetTime(time.TimeValue, time.TimeUnit, time.BaseUnit);
        }

        public void SetTime(double value, TimeUnit unit, TimeUnit baseUnit)
        {
            SetTime((double?)value, unit, baseUnit);
        }

        private void SetTime(double? value, TimeUnit unit, TimeUnit baseUnit)
        {
            var e = new TimeDoubleChangingEventArgs(new TimeDouble(this), new TimeDouble { TimeValue = value, TimeUnit = unit, BaseUnit = baseUnit });
            TimeValueChanging?.Invoke(this, e);
            // A handler may have set this object again meanwhile; NewTime is compared with what it
            // holds now.
            if (e.Cancel || (e.NewTime.TimeValue == TimeValue && e.NewTime.TimeUnit == TimeUnit && e.NewTime.BaseUnit == BaseUnit))
                return;
            TimeValue = e.NewTime.TimeValue;
            TimeUnit = e.NewTime.TimeUnit;
            BaseUnit = e.NewTime.BaseUnit;
            TimeValueChanged?.Invoke(this, EventArgs.Empty);
        }

        public double TimeValueToAnotherUnit(TimeUnit unit)
        {
            return UnitConverter.FromTimeUnitToOtherUnit(TimeValue.Value, TimeUnit, unit);
        }

        public double TimeValueToPicoseconds()
        {
            return TimeValueToAnotherUnit(TimeUnit.PicoSec);
        }

        /// <summary>The same time in the unit given.</summary>
        public TimeDouble ToUnit(TimeUnit unit)
        {
            return new TimeDouble(TimeValueToAnotherUnit(unit), unit, BaseUnit);
        }

        /// <summary>The same time in the unit that <see cref="UnitConverter.NearestUnit"/> picks.</summary>
        public TimeDouble ToNearestUnit()
        {
            return ToUnit(UnitConverter.NearestUnit(this));
        }

        public static TimeDouble Min(TimeDouble a, TimeDouble b)
        {
            return a <= b ? a : b;
        }

        public static TimeDouble Max(TimeDouble a, TimeDouble b)
        {
            return a >= b ? a : b;
        }

        public override string ToString()
        {
            if (!IsValid())
                return "NULL";
            return TimeValue.Value.ToString(UnitConverter.GetUnitFormatter(TimeUnit, BaseUnit)) + " " + TimeUnit.GetDescription();
        }

        // Invalid times give null, so they equal each other and compare false with anything.
        private static double? Ps(TimeDouble time)
        {
            return time.IsValid() ? time.TimeValueToPicoseconds() : (double?)null;
        }

        // A result of two times takes the coarser unit (TimeUnit lists units from fine to coarse)
        // and the finer base unit: 0 ps + 2 µs gives 2 µs.
        private static TimeDouble FromPs(double ps, TimeDouble a, TimeDouble b)
        {
            var unit = a.TimeUnit > b.TimeUnit ? a.TimeUnit : b.TimeUnit;
            return new TimeDouble(UnitConverter.FromTimeUnitToOtherUnit(ps, TimeUnit.PicoSec, unit), unit, a.BaseUnit < b.BaseUnit ? a.BaseUnit : b.BaseUnit);
        }

        public static bool operator ==(TimeDouble a, TimeDouble b)
        {
            return ReferenceEquals(a, b) || (!(a is null) && !(b is null) && Ps(a) == Ps(b));
        }

        public static bool operator !=(TimeDouble a, TimeDouble b) => !(a == b);
        public static bool operator <(TimeDouble a, TimeDouble b) => Ps(a) < Ps(b);
        public static bool operator >(TimeDouble a, TimeDouble b) => Ps(a) > Ps(b);
        public static bool operator <=(TimeDouble a, TimeDouble b) => Ps(a) <= Ps(b);
        public static bool operator >=(TimeDouble a, TimeDouble b) => Ps(a) >= Ps(b);
        public static TimeDouble operator +(TimeDouble a, TimeDouble b) => FromPs(a.TimeValueToPicoseconds() + b.TimeValueToPicoseconds(), a, b);
        public static TimeDouble operator -(TimeDouble a, TimeDouble b) => FromPs(a.TimeValueToPicoseconds() - b.TimeValueToPicoseconds(), a, b);
        public static TimeDouble operator *(TimeDouble a, double factor) => new TimeDouble(a.TimeValue.Value * factor, a.TimeUnit, a.BaseUnit);
        public static TimeDouble operator *(double factor, TimeDouble a) => a * factor;
        public static TimeDouble operator /(TimeDouble a, double divisor) => new TimeDouble(a.TimeValue.Value / divisor, a.TimeUnit, a.BaseUnit);
        public static double operator /(TimeDouble a, TimeDouble b) => a.TimeValueToPicoseconds() / b.TimeValueToPicoseconds();

        public override bool Equals(object obj)
        {
            return obj is TimeDouble time && this == time;
        }

        public override int GetHashCode()
        {
            return Ps(this).GetHashCode();
        }
    }

    public class TimeDoubleChangingEventArgs : CancelEventArgs
    {
        public TimeDoubleChangingEventArgs(TimeDouble oldTime, TimeDouble newTime)
        {
            OldTime = oldTime;
            NewTime = newTime;
        }

        /// <summary>A copy of the value before the change.</summary>
        public TimeDouble OldTime { get; }

        /// <summary>The value to be taken; handlers may set it to another time.</summary>
        public TimeDouble NewTime { get; }
    }
}
