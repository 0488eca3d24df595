namespace DraveDex.Cloud.Core.Models
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    using Newtonsoft.Json;

    /// <summary>
    /// Data captured in reaction to an event.
    /// </summary>
    [System.Serializable]
    public class CloudWaveformMessage : CloudDataMessageBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CloudWaveformMessage" /> class.
        /// </summary>
        public CloudWaveformMessage()
            : base("Waveform")
        {
            // Starts empty. The parameterized constructor replaces this list.
            this.Payload = new List<WaveformPayload>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CloudWaveformMessage"/> class.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="triggerTime">The trigger time.</param>
        /// <param name="firstPointTime">The time of the first reading.</param>
        /// <param name="samplingFrequency">The sampling frequency.</param>
        /// <param name="samples">The samples.</param>
        public CloudWaveformMessage(string tag, DateTime triggerTime, DateTime firstPointTime, double samplingFrequency, IList<float> samples)
            : this()
        {
            // Replaces the empty list from the default constructor with exactly one payload, so
            // ToString reports "Waveform: tag + 0 more".
            this.Payload = new List<WaveformPayload>
            {
                new WaveformPayload(tag, triggerTime, firstPointTime, samplingFrequency, samples)
            };
        }

        /// <summary>
        /// Gets the payload.
        /// </summary>
        [JsonProperty("payload")]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public IList<WaveformPayload> Payload { get; set; }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            // Three payloads give "Waveform: tagA + 2 more". An empty list gives "no data + 0
            // more" and a null list gives "empty".
            string message = "empty";
            if (this.Payload != null)
            {
                string temp = "no data";
                int remaining = this.Payload.Count;

                if (remaining > 0)
                {
                    temp = this.Payload[0].Tag;
                    remaining--;
                }

                message = $"{temp} + {remaining} more";
            }

            return $"{this.ContentType}: {message}";
        }
    }
}
