using Framework.Interfaces.CommonDataStructures;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Framework.Common.Calculation
{
    /// <summary>
    /// Provides cumulative correction calculation
    /// </summary>
    public static class CumulativeCorrection
    {
        /// <summary>
        /// Gets the default cumulative rollover threshold value
        /// </summary>
        public static double DefaultRolloverThreshold
        {
            // This is the value passed to CumulativeToIntervalCalculator.GetIntervalValue by the
            // overload without a threshold. Any replacement must stay above zero or the
            // calculation throws.
            get { return 0.1; }
        }

        /// <summary>
        /// Gets the cumulative invalid value indicator
        /// </summary>
        public static double InvalidValue
        {
            get { return CumulativeData.InvalidValue; }
        }

        /// <summary>
        /// Gets the number of hours of data we need at the start of the time begin to calculate correctly
        /// </summary>
        // Needed to give enough time to be able to distinguish two readings 
        // that delta-sum to 0.0 from two readings separated by a long gap missing data. 
        // For data with 15 minute resolution, had to 'push out' by a nominal hour to avoid the problem of readings
        // that need to be excluded are also excluded from the calc.
        public static double CumulativeStartContextHours
        {
            // The context points are taken from this span, so a reading more than two hours before
            // start is absent when data is fetched with AdjustStartTime.
            get { return 2.0; }
        }

        /// <summary>
        /// Gets the number of hours of data we need at the end of the time period to calculate correctly
        /// </summary>
        public static double CumulativeEndContextHours
        {
            // The point after end is taken from this span, so a series whose next reading is more
            // than an hour late ends with Last Invalid.
            get { return 1.0; }
        }
        
        /// <summary>
        /// Calculate correction for raw cumulative data, from one non-null cumulative value 
        /// to the next non-null cumulative value, with cumulative reset handling,
        /// also including one previous cumulative value to seed the correction calculation.
        /// </summary>
        /// <param name="rawData">raw cumulative data</param>
        /// <param name="start">start time</param>
        /// <param name="end">end time </param>
        /// <returns>Iinterval values</returns>
        public static IList<TimeValuePair> IntervalFromCumulativeData(IList<TimeValuePair> rawData, DateTimeOffset start, DateTimeOffset end)
        {
            return IntervalFromCumulativeData(rawData, start, end, DefaultRolloverThreshold);
        }
        
        /// <summary>
        /// Calculate correction for raw cumulative data, from one non-null cumulative value 
        /// to the next non-null cumulative value, with cumulative reset handling,
        /// also including one previous cumulative value to seed the correction calculation.
        /// </summary>
        /// <param name="rawData">raw cumulative data</param>
        /// <param name="start">start time</param>
        /// <param name="end">end time </param>
        /// <param name="rolloverThreshold">the rollover threshold to use</param>
        /// <returns>Iinterval values</returns>
        public static IList<TimeValuePair> IntervalFromCumulativeData(IList<TimeValuePair> rawData, DateTimeOffset start, DateTimeOffset end, double rolloverThreshold)
        {
            if (rawData == null)
            {
                throw new ArgumentNullException("rawData");
            }

            if (start > end)
            {
                throw new ArgumentOutOfRangeException("start");
            }

            // This is checked before the threshold, so an empty range returns an empty list even
            // when the threshold is not positive. A null rawData still throws first.
            if (start == end)
            {
                return new List<TimeValuePair>();
            }

            // The same check is repeated in CalculateIntervalValues, which is public and can be
            // called directly.
            if (rolloverThreshold <= 0.0)
            {
                throw new ArgumentException("rollover threshold must be greater than zero");
            }

            // eliminate duplicates
            // sort - for good measure.
            var sortedAndDuplicatesEliminated = EliminateDuplicateDataAndSort(rawData);

            // get context points
            var context = GetContextPoints(sortedAndDuplicatesEliminated, start, end);

            // extract the raw values from the full data for calculation
            var valuesToCalculate = sortedAndDuplicatesEliminated.Where(tvp => tvp.TimestampUtc.ToDateTimeOffset() > start &&
                                                                            tvp.TimestampUtc.ToDateTimeOffset() <= end);

            // The values passed on lie strictly after start and up to and including end. A reading
            // exactly at start is not output; it becomes the Previous context. The first point
            // after end becomes Last.
            return CalculateIntervalValues(context.PreviousPrevious, context.Previous, valuesToCalculate, context.Last, rolloverThreshold);
        }

        /// <summary>
        /// Sorts and eliminates duplicates from a collection of raw TimeValuePairs.
        /// </summary>
        /// <param name="dataWithDuplicates">Collection of TimeValuePairs</param>
        /// <returns>The input data with duplicates eliminated and sorted by timestamp</returns>
        public static IList<TimeValuePair> EliminateDuplicateDataAndSort(IList<TimeValuePair> dataWithDuplicates)
        {
            if (dataWithDuplicates == null)
            {
                throw new ArgumentNullException("dataWithDuplicates");
            }


            // The sort runs before Distinct, and OrderBy is stable. Among entries that
            // TimeValueComparer treats as equal, the first one in input order is kept and the rest
            // are dropped.
            return
                dataWithDuplicates.OrderBy(tvp => tvp.TimestampUtc).Distinct(new TimeValueComparer()).ToList();
        }

        /// <summary>
        /// Gets the previous and last context points
        /// </summary>
        /// <param name="data">raw, cleaned and, sorted data</param>
        /// <param name="start">The start time to find context for</param>
        /// <param name="end">The end time to find context for</param>
        /// <returns>Context for the series</returns>
        /// <remarks>
        /// If no points in the data set preceed the start time, the previous and previousprevious values are set to Invalid
        /// If no points in the data set follow the end time, the last value is set to Invalid
        /// If there was at least one point prior to the start of data, but only one, the previouprevious value is set to Invalid
        /// </remarks>
        public static SeriesContext GetContextPoints(IEnumerable<TimeValuePair> data, DateTimeOffset start, DateTimeOffset end)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            if (start > end)
            {
                throw new ArgumentOutOfRangeException("start");
            }

            var result = new SeriesContext();

            var previousContext = GetPriorContextPoint(data, start);
            // A zero tick count is the sentinel that GetPriorContextPoint returns when nothing
            // lies at or before start. A real reading stamped at tick zero would therefore be
            // treated as missing, and Previous would stay at its default.
            if (previousContext.TimestampUtc.UtcTicks != 0)
            {
                result.Previous = previousContext.Value;
                // GetPriorContextPoint includes points equal to its time. Stepping back one
                // millisecond keeps it from returning the Previous point again, so it finds the
                // point before Previous.
                var previousPreviousContext = GetPriorContextPoint(data,
                    previousContext.TimestampUtc.ToDateTimeOffset().AddMilliseconds(-1));
                if (previousPreviousContext.TimestampUtc.UtcTicks != 0)
                {
                    result.PreviousPrevious = previousPreviousContext.Value;
                }
            }

            // When no point follows end, Last keeps its default, which the remarks describe as
            // Invalid.
            var nextContext = GetSubsequentContextPoint(data, end);
            if (nextContext.TimestampUtc.UtcTicks != 0)
            {
                result.Last = nextContext.Value;
            }

            return result;
        }

        /// <summary>
        /// Gets the previous context point in the data set.
        /// </summary>
        /// <param name="data">The data set to search in</param>
        /// <param name="current">The current point in time</param>
        /// <returns>TimeValuePair with the timestamp of the context point, 
        /// or zero timestamp if no prior context point was found</returns>
        public static TimeValuePair GetPriorContextPoint(IEnumerable<TimeValuePair> data, DateTimeOffset current)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // This filters and orders the data itself, so it does not depend on the caller passing
            // sorted input. Take(1) keeps only the latest point at or before current.
            var orderedData = data.Where(tvp => tvp.TimestampUtc.ToDateTimeOffset() <= current)
                .OrderByDescending(tvp => tvp.TimestampUtc).Take(1);

            // dummy point to test against, since existing past value may be valid.
            var timeValuePair = new TimeValuePair(new Timestamp(0), InvalidValue);

            // This loop runs at most once. When the query is empty, the zero-timestamp sentinel is
            // returned with InvalidValue.
            foreach (var entry in orderedData)
            {
                timeValuePair = entry;
            }

            return timeValuePair;
        }

        /// <summary>
        /// Gets the subsequent context point in the data set.
        /// </summary>
        /// <param name="data">The data set to search in</param>
        /// <param name="current">The current point in time</param>
        /// <returns>TimeValuePair with the timestamp of the context point, 
        /// or zero timestamp if no subsequent context point was found</returns>
        public static TimeValuePair GetSubsequentContextPoint(IEnumerable<TimeValuePair> data, DateTimeOffset current)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // The comparison is strict, so a point exactly at current is never returned. This
            // matches the window that includes end.
            var orderedData = data.Where(tvp => tvp.TimestampUtc.ToDateTimeOffset() > current)
                .OrderBy(tvp => tvp.TimestampUtc).Take(1);

            // dummy point to test against, since existing value may be valid.
            var timeValuePair = new TimeValuePair(new Timestamp(0), InvalidValue);

            foreach (var entry in orderedData)
            {
                timeValuePair = entry;
            }

            return timeValuePair;
        }

        /// <summary>
        /// Calculates interval values
        /// </summary>
        /// <param name="previousPreviousCumulative">the double cumulative value at the previous-previous value</param>
        /// <param name="previousCumulative">the double cumulative value at the previous value</param>
        /// <param name="sortedData">the sorted TimeValuePairs</param>
        /// <param name="lastCumulative">the double cumulative value at the last value</param>
        /// <param name="rolloverThreshold">the rollover threshold to use</param>
        /// <returns>The calculated interval values</returns>
        public static IList<TimeValuePair> CalculateIntervalValues(double previousPreviousCumulative, double previousCumulative,
            IEnumerable<TimeValuePair> sortedData, double lastCumulative, double rolloverThreshold)
        {
            if (sortedData == null)
            {
                throw new ArgumentNullException("sortedData");
            }

            if (rolloverThreshold <= 0.0)
            {
                throw new ArgumentException("rollover threshold must be greater than zero");
            }

            var calculatedIntervalValues = new List<TimeValuePair>();
            var data = sortedData.ToList();

            var dataCount = data.Count;

            // With no points in the window, an empty list is returned and the context values are
            // ignored.
            if (dataCount <= 0)
                return calculatedIntervalValues;

            // prepare to perform correction calculations
            var correctionData = CumulativeData.GetInitialCorrectionData(previousPreviousCumulative,
                previousCumulative, data[0].Value);
            // walk data by index to calculate inclusive intervals
            for (var index = 0; index < dataCount; index++)
            {
                // The final point in the window has no successor in the list, so the point after
                // end supplies its next value. With no such point, lastCumulative is InvalidValue.
                var nextValue = index < dataCount - 1 ? data[index + 1].Value : lastCumulative;
                // The correction data is seeded with PreviousPrevious, Previous and the first
                // value. Each iteration feeds in the successor value before the current interval
                // is checked and computed.
                correctionData.Advance(nextValue);

                if (correctionData.IsCurrentValid)
                {
                    var currentIntervalValue = CumulativeToIntervalCalculator.GetIntervalValue(correctionData, rolloverThreshold);

                    // Invalid intervals are dropped rather than emitted. The output can hold fewer
                    // points than the input, and gaps are left unfilled.
                    if (CumulativeData.IsValid(currentIntervalValue))
                    {
                        // Each interval takes the timestamp of its own raw reading.
                        var timestamp = data[index].TimestampUtc;
                        calculatedIntervalValues.Add(new TimeValuePair(timestamp, currentIntervalValue));
                    }
                }
            }
            return calculatedIntervalValues;
        }

        /// <summary>
        /// Get the adjusted start time to use to ensure correct calculations for cumulative data
        /// </summary>
        /// <param name="startTime">The actual startTime of the desired data</param>
        /// <returns>The DateTime to use as a startTime</returns>
        public static DateTime AdjustStartTime(DateTime startTime)
        {
            // Example: a start of 10:00 becomes 08:00 with the 2.0-hour context. For 15-minute
            // data, that gives up to eight readings before the requested start.
            return startTime.AddHours(-1 * CumulativeStartContextHours);
        }

        /// <summary>
        /// Get the adjusted end time to use to ensure correct calculations for cumulative data
        /// </summary>
        /// <param name="endTime">The actual endTime of the desired data</param>
        /// <returns>The DateTime to use as an endTime</returns>
        public static DateTime AdjustEndTime(DateTime endTime)
        {
            // Example: an end of 10:00 becomes 11:00, so a reading after end is fetched to serve
            // as Last.
            return endTime.AddHours(CumulativeEndContextHours);
        }

        /// <summary>
        /// Get the adjusted start time to use to ensure correct calculations for cumulative data
        /// </summary>
        /// <param name="startTime">The actual startTime of the desired data</param>
        /// <returns>The DateTimeOffset to use as a startTime</returns>
        public static DateTimeOffset AdjustStartTime(DateTimeOffset startTime)
        {
            // The offset is kept; only the clock time moves back by CumulativeStartContextHours.
            return startTime.AddHours(-1 * CumulativeStartContextHours);
        }

        /// <summary>
        /// Get the adjusted end time to use to ensure correct calculations for cumulative data
        /// </summary>
        /// <param name="endTime">The actual endTime of the desired data</param>
        /// <returns>The DateTimeOffset to use as an endTime</returns>
        public static DateTimeOffset AdjustEndTime(DateTimeOffset endTime)
        {
            return endTime.AddHours(CumulativeEndContextHours);
        }

        /// <summary>
        /// Get the adjusted start time to use to ensure correct calculations for cumulative data
        /// </summary>
        /// <param name="startTime">The actual startTime of the desired data</param>
        /// <returns>The Timestamp to use as a startTime</returns>
        public static Timestamp AdjustStartTime(Timestamp startTime)
        {
            // The Timestamp is converted through DateTimeOffset, so it shares the DateTimeOffset
            // adjustment.
            return new Timestamp(AdjustStartTime(startTime.ToDateTimeOffset()));
        }

        /// <summary>
        /// Get the adjusted end time to use to ensure correct calculations for cumulative data
        /// </summary>
        /// <param name="endTime">The actual endTime of the desired data</param>
        /// <returns>The Timestamp to use as an endTime</returns>
        public static Timestamp AdjustEndTime(Timestamp endTime)
        {
            // The Timestamp is converted through DateTimeOffset, so it shares the DateTimeOffset
            // adjustment.
            return new Timestamp(AdjustEndTime(endTime.ToDateTimeOffset()));
        }

    }
}
