/*
 * Holds the readings that fell into one bin and rolls them up into a single number. Readings whose
 * value is NaN are dropped on entry, so every aggregate works only over real numbers, and an empty
 * bin yields NaN for each of the six rollups.
 */
using Framework.Interfaces.CommonDataStructures;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Framework.Common.Time.GroupingClasses
{
    public class GroupingBin
    {
        public string Identifier { get; private set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// Counts only stored readings, so NaN values passed in never add to it.
        /// </summary>
        public long Count { get { return this._pairs.Count; } }

        private readonly List<TimeValuePair> _pairs = new List<TimeValuePair>();

        public GroupingBin(string identifier)
        {
            Identifier = identifier;
            DisplayName = Identifier;
        }

        public void AddReading(TimeValuePair timeValuePair)
        {
            if (!double.IsNaN(timeValuePair.Value))
                _pairs.Add(timeValuePair);
        }



        public void AddReading(DateTimeOffset dateTimeOffset, double value)
        {
            // Checked here so no Timestamp is built for a value the other overload would drop
            // anyway.
            if (double.IsNaN(value))
                return;
            Timestamp tsUtc = new Timestamp(dateTimeOffset);
            AddReading(new TimeValuePair(tsUtc, value));
        }

        public double RollupByAggregationMethod(AggregationMethod aggregationMethod)
        {
            double rollupValue;
            switch (aggregationMethod)
            {
                case AggregationMethod.Sum:
                    rollupValue = CalculateSum();
                    break;
                case AggregationMethod.Average:
                    rollupValue = CalculateAverage();
                    break;
                case AggregationMethod.Maximum:
                    rollupValue = CalculateMaximum();
                    break;
                case AggregationMethod.Minimum:
                    rollupValue = CalculateMinimum();
                    break;
                case AggregationMethod.Earliest:
                    rollupValue = EarliestValue();
                    break;
                case AggregationMethod.Latest:
                    rollupValue = LatestValue();
                    break;
                default:
                    // Any AggregationMethod value other than the six handled ones throws
                    // ArgumentException.
                    throw new ArgumentException(string.Format("Unsupported aggregation method ({0}) reuested in stream provider", Enum.GetName(typeof(AggregationMethod), aggregationMethod)));
            }
            return rollupValue;
        }

        public double CalculateMinimum()
        {
            // Empty bins return NaN rather than letting Enumerable.Min throw on an empty sequence.
            return _pairs.Count == 0 ? double.NaN : _pairs.Min(pair => pair.Value);
        }

        public double CalculateMaximum()
        {
            return _pairs.Count == 0 ? double.NaN : _pairs.Max(pair => pair.Value);
        }

        public double CalculateSum()
        {
            // An empty bin sums to NaN, not zero, so callers can tell no data from a true total of
            // zero.
            return _pairs.Count == 0 ? double.NaN : _pairs.Sum(pair => pair.Value);
        }

        public double CalculateAverage()
        {
            return _pairs.Count == 0 ? double.NaN : _pairs.Average(pair => pair.Value);
        }

        public double EarliestValue()
        {
            var value = double.NaN;
            var earliest = Timestamp.MaxValue;
            foreach (var p in _pairs)
            {
                // The strict comparison keeps the first of several readings sharing the earliest
                // time: stamps t, t with values 5, 7 give 5.
                if (p.TimestampUtc < earliest)
                {
                    earliest = p.TimestampUtc;
                    value = p.Value;
                }
            }
            return value;
        }

        public Timestamp EarliestTimestampUtc()
        {
            // Returns Timestamp.MaxValue when the bin is empty, so callers should check Count
            // first.
            var earliest = Timestamp.MaxValue;
            foreach (var p in _pairs)
            {
                if (p.TimestampUtc < earliest)
                {
                    earliest = p.TimestampUtc;
                }
            }
            return earliest;
        }

        public double LatestValue()
        {
            var value = double.NaN;
            var latest = Timestamp.MinValue;
            foreach (var p in _pairs)
            {
                // Using >= makes the last of several readings sharing the latest time win: stamps
                // t, t with values 5, 7 give 7.
                if (p.TimestampUtc >= latest)
                {
                    latest = p.TimestampUtc;
                    value = p.Value;
                }
            }
            return value;
        }
    }


}
