// Stand-in for the maker's IonDataApi library: reads bursts, here from DataStore.Bursts. Results are copies ordered
// by trigger time then id; without burst data each series keeps its quantity but no data points.
using System;
using System.Collections.Generic;
using System.Linq;

namespace IonDataApi.Core.Bursts.Data
{
    public partial class BurstFactory
    {
        private static readonly BurstFactory Factory = new BurstFactory();

        public static BurstFactory Instance => Factory;

        /// <summary>The bursts the filter selects.</summary>
        public IList<Burst> GetBursts(BurstFilter filter)
        {
            if (filter == null)
                throw new ArgumentNullException(nameof(filter));

            lock (DataStore.SyncRoot)
            {
                var bursts = DataStore.Bursts
                    .Where(b => b != null)
                    .Where(b => filter.DeviceFilter == null || filter.DeviceFilter.Matches(b.Source))
                    .Where(b => !filter.StartDateUtc.HasValue || b.TriggerTimeUtc >= filter.StartDateUtc.Value)
                    .Where(b => !filter.EndDateUtc.HasValue || b.TriggerTimeUtc <= filter.EndDateUtc.Value)
                    .OrderBy(b => b.TriggerTimeUtc)
                    .ThenBy(b => b.Id);

                var selected = filter.MaxBursts > 0 ? bursts.Take(filter.MaxBursts) : bursts;
                return selected.Select(b => Copy(b, filter.IncludeBurstData)).ToList();
            }
        }

        /// <summary>The bursts with the given ids (ids with no burst are left out).</summary>
        public IList<Burst> GetBurstsById(bool includeBurstData, IEnumerable<long> burstIdsToRetrieve)
        {
            if (burstIdsToRetrieve == null)
                throw new ArgumentNullException(nameof(burstIdsToRetrieve));

            var ids = new HashSet<long>(burstIdsToRetrieve);
            lock (DataStore.SyncRoot)
            {
                return DataStore.Bursts
                    .Where(b => b != null && ids.Contains(b.Id))
                    .OrderBy(b => b.TriggerTimeUtc)
                    .ThenBy(b => b.Id)
                    .Select(b => Copy(b, includeBurstData))
                    .ToList();
            }
        }

        private static Burst Copy(Burst burst, bool includeBurstData)
        {
            return new Burst
            {
                Id = burst.Id,
                Source = burst.Source == null ? null : new IonSources.IonSource { SourceId = burst.Source.SourceId, SystemName = burst.Source.SystemName, DisplayName = burst.Source.DisplayName },
                TriggerTimeUtc = burst.TriggerTimeUtc,
                Series = (burst.Series ?? new List<BurstSeries>())
                    .Where(s => s != null)
                    .Select(s => new BurstSeries
                    {
                        Quantity = s.Quantity == null ? null : new IonQuantities.IonQuantity { Id = s.Quantity.Id, SystemName = s.Quantity.SystemName },
                        DataPoints = includeBurstData && s.DataPoints != null
                            ? s.DataPoints.Where(p => p != null).Select(p => new BurstDataPoint { TimestampUtc = p.TimestampUtc, Value = p.Value }).ToList()
                            : new List<BurstDataPoint>()
                    })
                    .ToList()
            };
        }
    }
}
