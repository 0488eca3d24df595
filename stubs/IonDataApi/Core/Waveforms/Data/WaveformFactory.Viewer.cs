// Stand-in for the maker's IonDataApi library: the waveforms of DataStore.Waveforms bundled by trigger (the waveforms
// of one source's measurements recorded at one trigger time), for the alarm viewer. A waveform's source is looked up by
// its name among the store's sources (a source the store does not know matches a device filter by name only).
using System;
using System.Collections.Generic;
using System.Linq;
using IonDataApi.Core.IonSources;
using IonDataApi.Core.IonSources.Data;

namespace IonDataApi.Core.Waveforms.Data
{
    /// <summary>The waveforms of one source recorded at one trigger (returned as JSON).</summary>
    public class WaveformBundle
    {
        public int? SourceId { get; set; }

        /// <summary>The source's system name.</summary>
        public string SourceName { get; set; }

        public string SourceDisplayName { get; set; }

        public DateTime TriggerTimeUtc { get; set; }

        /// <summary>The waveforms (copies), by measurement name.</summary>
        public List<BasicWaveform> Waveforms { get; set; } = new List<BasicWaveform>();
    }

    public partial class WaveformFactory
    {
        /// <summary>The bundles of the waveforms the filter selects, by trigger time then source name.</summary>
        public IList<WaveformBundle> GetWaveformBundles(WaveformFilter filter)
        {
            if (filter == null)
                throw new ArgumentNullException(nameof(filter));

            lock (DataStore.SyncRoot)
            {
                var sources = new Dictionary<string, IonSource>(StringComparer.OrdinalIgnoreCase);
                Func<string, IonSource> sourceOf = name =>
                {
                    if (!sources.TryGetValue(name, out var source))
                    {
                        source = IonSourceLookup.FindBySystemName(name) ?? new IonSource { SourceId = 0, SystemName = name };
                        sources.Add(name, source);
                    }
                    return source;
                };

                var bundles = DataStore.Waveforms
                    .Where(w => w != null && w.Source != null)
                    .Where(w => filter.Measurements == null || filter.Measurements.Count == 0
                                || filter.Measurements.Any(m => string.Equals(m, w.Measurement, StringComparison.OrdinalIgnoreCase)))
                    .Where(w => !filter.StartDateUtc.HasValue || w.TriggerTimeUtc >= filter.StartDateUtc.Value)
                    .Where(w => !filter.EndDateUtc.HasValue || w.TriggerTimeUtc <= filter.EndDateUtc.Value)
                    .Where(w => filter.DeviceFilter == null || filter.DeviceFilter.Matches(sourceOf(w.Source)))
                    .GroupBy(w => new { Source = w.Source.ToUpperInvariant(), w.TriggerTimeUtc })
                    .Select(g =>
                    {
                        var source = sourceOf(g.First().Source);
                        return new WaveformBundle
                        {
                            SourceId = source.SourceId > 0 ? source.SourceId : (int?)null,
                            SourceName = source.SystemName,
                            SourceDisplayName = StoreView.DisplayNameOf(source),
                            TriggerTimeUtc = g.Key.TriggerTimeUtc,
                            Waveforms = g.OrderBy(w => w.Measurement, StringComparer.OrdinalIgnoreCase)
                                .Select(w => new BasicWaveform
                                {
                                    Source = w.Source,
                                    Measurement = w.Measurement,
                                    TriggerTimeUtc = w.TriggerTimeUtc,
                                    TimeOfFirstPointUtc = w.TimeOfFirstPointUtc,
                                    SamplingFrequency = w.SamplingFrequency,
                                    Samples = (w.Samples ?? new List<double>()).ToList()
                                })
                                .ToList()
                        };
                    })
                    .OrderBy(b => b.TriggerTimeUtc)
                    .ThenBy(b => b.SourceName, StringComparer.OrdinalIgnoreCase);

                return filter.MaxBundles > 0 ? bundles.Take(filter.MaxBundles).ToList() : bundles.ToList();
            }
        }
    }
}
