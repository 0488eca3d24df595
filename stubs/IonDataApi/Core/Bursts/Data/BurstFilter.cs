// Stand-in for the maker's IonDataApi library: which bursts a query returns (devices, trigger time range, whether
// with their data points, how many at most).
using System;
using IonDataApi.Core.IonSources.Data.Filters;

namespace IonDataApi.Core.Bursts.Data
{
    public class BurstFilter
    {
        /// <summary>Devices; null for every device.</summary>
        public DeviceFilter DeviceFilter { get; set; }

        /// <summary>Earliest trigger time (inclusive); null for no bound.</summary>
        public DateTime? StartDateUtc { get; set; }

        /// <summary>Latest trigger time (inclusive); null for no bound.</summary>
        public DateTime? EndDateUtc { get; set; }

        /// <summary>Whether the series carry their data points.</summary>
        public bool IncludeBurstData { get; set; }

        /// <summary>Most bursts returned (the earliest ones); 0 or less for no limit.</summary>
        public int MaxBursts { get; set; }
    }
}
