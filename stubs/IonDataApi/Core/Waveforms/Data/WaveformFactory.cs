// Stand-in for the maker's IonDataApi library: reads waveforms, here from DataStore.Waveforms. Source and measurement
// names compare without case; the trigger time range is inclusive; results are copies ordered by trigger time.
using System;
using System.Collections.Generic;
using System.Linq;

namespace IonDataApi.Core.Waveforms.Data
{
    public partial class WaveformFactory
    {
        private static readonly WaveformFactory Factory = new WaveformFactory();

        public static WaveformFactory Instance => Factory;

        /// <summary>The waveforms of a source's measurement triggered between the two times.</summary>
        public IList<BasicWaveform> GetBasicWaveforms(string sourceName, string measurementName, DateTime startTimeUtc, DateTime endTimeUtc)
        {
            if (string.IsNullOrWhiteSpace(sourceName))
                throw new ArgumentException("A source name is required.", nameof(sourceName));
            if (string.IsNullOrWhiteSpace(measurementName))
                throw new ArgumentException("A measurement name is required.", nameof(measurementName));

            lock (DataStore.SyncRoot)
            {
                return DataStore.Waveforms
                    .Where(w => w != null
                                && string.Equals(w.Source, sourceName, StringComparison.OrdinalIgnoreCase)
                                && string.Equals(w.Measurement, measurementName, StringComparison.OrdinalIgnoreCase)
                                && w.TriggerTimeUtc >= startTimeUtc
                                && w.TriggerTimeUtc <= endTimeUtc)
                    .OrderBy(w => w.TriggerTimeUtc)
                    .Select(w => new BasicWaveform
                    {
                        Source = w.Source,
                        Measurement = w.Measurement,
                        TriggerTimeUtc = w.TriggerTimeUtc,
                        TimeOfFirstPointUtc = w.TimeOfFirstPointUtc,
                        SamplingFrequency = w.SamplingFrequency,
                        Samples = (w.Samples ?? new List<double>()).ToList()
                    })
                    .ToList();
            }
        }
    }
}
