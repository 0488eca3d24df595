// Stand-in for the maker's IonDataApi library: bursts as the alarm viewer shows them (returned as JSON): source,
// trigger time and one series per quantity with its data points.
using System;
using System.Collections.Generic;
using System.Linq;

namespace IonDataApi.Core.Bursts.Data
{
    public class BurstSeriesDisplay
    {
        public int? QuantityId { get; set; }

        /// <summary>The quantity's name, e.g. "Vln a".</summary>
        public string QuantityName { get; set; }

        public List<BurstDataPoint> DataPoints { get; set; } = new List<BurstDataPoint>();
    }

    public class BurstDisplay
    {
        public long Id { get; set; }

        public int? SourceId { get; set; }

        /// <summary>The source's system name.</summary>
        public string SourceName { get; set; }

        public string SourceDisplayName { get; set; }

        public DateTime TriggerTimeUtc { get; set; }

        public List<BurstSeriesDisplay> Series { get; set; } = new List<BurstSeriesDisplay>();
    }

    public partial class BurstFactory
    {
        /// <summary>The bursts as shown, in their order; series by quantity name, data points by time.</summary>
        public static List<BurstDisplay> ConvertToBurstDisplay(IEnumerable<Burst> bursts)
        {
            if (bursts == null)
                throw new ArgumentNullException(nameof(bursts));

            return bursts.Where(b => b != null)
                .Select(b => new BurstDisplay
                {
                    Id = b.Id,
                    SourceId = b.Source?.SourceId,
                    SourceName = b.Source?.SystemName,
                    SourceDisplayName = StoreView.DisplayNameOf(b.Source),
                    TriggerTimeUtc = b.TriggerTimeUtc,
                    Series = (b.Series ?? new List<BurstSeries>())
                        .Where(s => s != null)
                        .OrderBy(s => s.Quantity?.SystemName, StringComparer.OrdinalIgnoreCase)
                        .Select(s => new BurstSeriesDisplay
                        {
                            QuantityId = s.Quantity?.Id,
                            QuantityName = s.Quantity?.SystemName,
                            DataPoints = (s.DataPoints ?? new List<BurstDataPoint>())
                                .Where(p => p != null)
                                .OrderBy(p => p.TimestampUtc)
                                .Select(p => new BurstDataPoint { TimestampUtc = p.TimestampUtc, Value = p.Value })
                                .ToList()
                        })
                        .ToList()
                })
                .ToList();
        }
    }
}
