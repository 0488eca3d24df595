/*
 * Turns a window of cumulative readings into one interval value. A counter rollover is detected
 * when the current reading drops far below the prior reading, and in that case the interval is
 * estimated from the neighbouring intervals instead of taking the raw difference. GetIntervalValue
 * chooses between the two paths, and IsRollover and CalculateRolloverIntervalValue can also be
 * called on their own.
 */
using System;

namespace Framework.Common.Calculation
{
    public static class CumulativeToIntervalCalculator
    {
        public static double GetIntervalValue(CumulativeData data, double rolloverThreshold)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (!IsRollover(data, rolloverThreshold)) return data.GetCurrentIntervalValue();
            return CalculateRolloverIntervalValue(data);
        }

        public static bool IsRollover(CumulativeData data, double rolloverThreshold)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (rolloverThreshold <= 0) throw new ArgumentException("rollover threshold must be greater than zero");
            var referenceValue = data.PreviousValue;
            // Falls back to t(-2) when t(-1) is invalid, so a single bad reading does not hide a
            // rollover.
            if (!CumulativeData.IsValid(referenceValue)) referenceValue = data.PreviousPreviousValue;
            if (!data.IsCurrentValid || !CumulativeData.IsValid(referenceValue)) return false;
            if (referenceValue == 0d) return false;
            // Ratio test: with reference 1000 and current 50, the ratio is 0.05, which counts as a
            // rollover for a threshold of 0.1. A zero reference is excluded just above so there is
            // no division by zero.
            return (data.CurrentValue/referenceValue) < rolloverThreshold;
        }

        public static double CalculateRolloverIntervalValue(CumulativeData data)
        {
            if (data == null) throw new ArgumentNullException("data");
            var previousIntervalValue = data.GetPreviousIntervalValue();
            var nextIntervalValue = data.GetNextIntervalValue();

            var previousIntervalValueInvalid = !CumulativeData.IsValid(previousIntervalValue);
            var nextIntervalValueInvalid = !CumulativeData.IsValid(nextIntervalValue);

            if (previousIntervalValueInvalid && nextIntervalValueInvalid) return CumulativeData.InvalidValue;
            // When both neighbouring intervals are valid, they are averaged: a previous interval
            // of 10 and a next interval of 14 give 12.
            if (!previousIntervalValueInvalid && !nextIntervalValueInvalid) return (previousIntervalValue/2.0) + (nextIntervalValue/2.0);
            if (!CumulativeData.IsValid(previousIntervalValue)) return nextIntervalValue;
            return previousIntervalValue;
        }
    }
}
