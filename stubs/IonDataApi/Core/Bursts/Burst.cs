// Stand-in for the maker's IonDataApi library: a burst (a short run of RMS data a device records around a trigger),
// with one series per quantity.
using System;
using System.Collections.Generic;
using IonDataApi.Core.IonSources;

namespace IonDataApi.Core.Bursts
{
    public class Burst
    {
        public long Id { get; set; }

        public IonSource Source { get; set; }

        public DateTime TriggerTimeUtc { get; set; }

        public List<BurstSeries> Series { get; set; } = new List<BurstSeries>();
    }
}
