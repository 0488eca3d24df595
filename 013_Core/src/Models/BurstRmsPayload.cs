namespace DraveDex.Cloud.Core.Models
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    using Newtonsoft.Json;

    /// <summary>
    /// Trigger details for data captured during an event.
    /// </summary>
    [System.Serializable]
    public class BurstRmsPayload
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BurstRmsPayload"/> class.
        /// </summary>
        public BurstRmsPayload()
        {
            // Starts as an empty list rather than null, so readings can be added at once. A JSON
            // document that omits "readings" keeps this empty list.
            this.Readings = new List<TimeSeriesReading>();
        }

        /// <summary>
        /// Gets or sets the tag.
        /// </summary>
        /// <value>
        /// The tag.
        /// </value>
        [JsonProperty("tag")]
        public string Tag { get; set; }

        /// <summary>
        /// Gets the readings.
        /// </summary>
        [JsonProperty("readings")]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public IList<TimeSeriesReading> Readings { get; set; }

        /// <summary>
        /// Gets or sets the time of the event that triggered the capture of data.
        /// </summary>
        [JsonProperty("trigger")]
        public string TriggerTime { get; set; }
    }
}
