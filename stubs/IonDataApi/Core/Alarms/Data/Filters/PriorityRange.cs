// Stand-in for the maker's IonDataApi library: one band of alarm priorities a viewer filter lets through (the alarm
// viewer's priority classes, e.g. high 192-255, medium 128-191, low 64-127, clutter 0-63), both ends included.
using System;
using System.Collections.Generic;
using System.Linq;

namespace IonDataApi.Core.Alarms.Data.Filters
{
    public class PriorityRange
    {
        /// <summary>Lowest priority of the band.</summary>
        public int Start { get; set; }

        /// <summary>Highest priority of the band.</summary>
        public int End { get; set; }

        /// <summary>True when the priority lies in the band (ends given the wrong way round are swapped).</summary>
        public bool Contains(int priority)
        {
            return Math.Min(Start, End) <= priority && priority <= Math.Max(Start, End);
        }

        /// <summary>True when one of the bands holds the priority; a missing or empty list is no condition.</summary>
        internal static bool Allows(IList<PriorityRange> ranges, int priority)
        {
            return ranges == null || ranges.Count == 0 || ranges.Any(r => r != null && r.Contains(priority));
        }
    }
}
