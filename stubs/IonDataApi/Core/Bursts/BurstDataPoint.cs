// Stand-in for the maker's IonDataApi library: one value of a burst series.
using System;

namespace IonDataApi.Core.Bursts
{
    public class BurstDataPoint
    {
        public DateTime TimestampUtc { get; set; }

        public double Value { get; set; }
    }
}
