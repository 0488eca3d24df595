/*
 * One captured waveform for a tag: trigger time, time of the first sample, sampling frequency and
 * the samples themselves. The value constructor rejects a blank tag or null samples. It formats
 * both times to strings before storing them under the JSON names shown on each property.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace DraveDex.Cloud.Core.Models
{
    [Serializable]
    public class WaveformPayload
    {
        public WaveformPayload()
        {
            Samples = new List<Single>();
        }

        public WaveformPayload(string tag, DateTime triggerTime, DateTime firstPointTime, Double samplingFrequency, IList<Single> samples)
        {
            if (String.IsNullOrWhiteSpace(tag))
            {
                throw new ArgumentNullException("tag");
            }
            if (samples == null)
            {
                throw new ArgumentNullException("samples");
            }

            Tag = tag;
            // Both times use the same formatter as TimeSeriesReading timestamps, so waveform and
            // time-series times share one text format.
            TriggerTime = ModelExtensions.FormatTimestamp(triggerTime);
            FirstPointTime = ModelExtensions.FormatTimestamp(firstPointTime);
            SamplingFrequency = samplingFrequency;
            // The list is stored by reference, not copied, so later changes by the caller show up
            // in the payload.
            Samples = samples;
        }

        [JsonProperty("tag")]
        public string Tag { get; set; }

        [JsonProperty("trigger-time")]
        public string TriggerTime { get; set; }

        [JsonProperty("first-point-time")]
        public string FirstPointTime { get; set; }

        [JsonProperty("sampling-frequency")]
        public Double SamplingFrequency { get; set; }

        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        [JsonProperty("samples")]
        public IList<Single> Samples { get; set; }
    }
}
