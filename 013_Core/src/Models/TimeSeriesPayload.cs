/*
 * Holds a tag's timestamped readings, serialized with the short keys t and v for each reading. The
 * value constructor passes the timestamp and value through ModelExtensions formatting, so
 * Timestamp is stored as text. The parameterless constructors leave properties unset or empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace DraveDex.Cloud.Core.Models
{
    [Serializable]
    public class TimeSeriesPayload
    {
        public TimeSeriesPayload()
        {
            Readings = new List<TimeSeriesReading>();
        }

        [JsonProperty("tag")]
        public string Tag { get; set; }

        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        [JsonProperty("readings")]
        public IList<TimeSeriesReading> Readings { get; set; }
    }

    [Serializable]
    public class TimeSeriesReading
    {
        public TimeSeriesReading()
        {
        }

        public TimeSeriesReading(DateTime timestampUtc, object value)
        {
            Timestamp = ModelExtensions.FormatTimestamp(timestampUtc);
            Value = ModelExtensions.FormatValue(value);
        }

        [JsonProperty("t")]
        public string Timestamp { get; set; }

        [JsonProperty("v")]
        public object Value { get; set; }
    }
}
