using System;
using Framework.Interfaces.CommonDataStructures;

namespace Framework.Common.Calculation
{
    /// <summary>
    /// Sliding window of cumulative readings t(-2)..t(1) used to turn a running total into
    /// per-interval values. Every slot starts as InvalidValue.
    /// </summary>
    public class CumulativeData
    {
        public CumulativeData()
        {
            LastValidValue = InvalidValue;

            PreviousPreviousValue = InvalidValue;
            PreviousValue = InvalidValue;
            CurrentValue = InvalidValue;
            NextValue = InvalidValue;
        }

        /// <summary>
        /// Indicator of an invalid value
        /// </summary>
        public static double InvalidValue { get { return TransportDataObject.InvalidValue; } }

        /// <summary>
        /// The last 'valid' reading. Does not become invalid if subsequent readings are
        /// invalid. This is used as t(-1) in the current interval value calculation when
        /// the preceding row(s) is invalid.
        /// </summary>
        public double LastValidValue { get; set; }

        /// <summary>
        /// t(-2), the datapoint two intervals ago.  Used to calculate the previous interval.
        /// </summary>
        public double PreviousPreviousValue { get; set; }

        /// <summary>
        /// t(-1), the datapoint one interval ago.  Used to calculate the current interval.
        /// </summary>
        public double PreviousValue { get; set; }

        /// <summary>
        /// The value at time t.  This is the target datapoint.  It's decrease from the
        /// previous datapoint is the calculated interval value.
        /// </summary>
        public double CurrentValue { get; set; }

        /// <summary>
        /// t(1), the datapoint from the next interval.  Used to calculate the current interval
        /// in case of a rollover event.
        /// </summary>
        public double NextValue { get; set; }

        /// <summary>
        /// Slots shift oldest-first, so no value is overwritten before it is copied. LastValidValue
        /// takes the outgoing current value only when it is valid, so it never holds an invalid
        /// reading.
        /// </summary>
        public void Advance(double nextValue)
        {
            PreviousPreviousValue = PreviousValue;
            PreviousValue = CurrentValue;
            if (IsCurrentValid) LastValidValue = CurrentValue;
            CurrentValue = NextValue;
            NextValue = nextValue;
        }

        public bool IsCurrentValid
        {
            get { return IsValid(CurrentValue); }
        }

        public static bool IsValid(double value)
        {
            // The InvalidValue sentinel counts as invalid alongside NaN and infinities.
            return !(Double.IsInfinity(value) || Double.IsNaN(value) || value == InvalidValue);
        }

        /// <summary>
        /// Arguments land one slot early (previousPreviousValue in PreviousValue, and so on), so
        /// one Advance call lines them up with their names.
        /// </summary>
        public static CumulativeData GetInitialCorrectionData(double previousPreviousValue, double previousValue, double currentValue)
        {
            return new CumulativeData {PreviousValue = previousPreviousValue, CurrentValue = previousValue, NextValue = currentValue};
        }

        public double GetCurrentIntervalValue()
        {
            if (!IsCurrentValid) return InvalidValue;
            // Skips an invalid t(-1): with LastValidValue 100, PreviousValue invalid and
            // CurrentValue 130, the result is 30.
            var comparativeValue = IsValid(PreviousValue) ? PreviousValue : LastValidValue;
            if (!IsValid(comparativeValue)) return InvalidValue;
            return CurrentValue - comparativeValue;
        }

        public double GetNextIntervalValue()
        {
            // Example: CurrentValue 130 and NextValue 145 give 15.
            if (!IsCurrentValid || !IsValid(NextValue)) return InvalidValue;
            return NextValue - CurrentValue;
        }

        public double GetPreviousIntervalValue()
        {
            if (!IsValid(PreviousValue) || !IsValid(PreviousPreviousValue)) return InvalidValue;
            return PreviousValue - PreviousPreviousValue;
        }
    }
}
