namespace DraveDex.Cloud.Core.Models
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    using Newtonsoft.Json;

    /// <summary>
    /// Data captured in reaction to an event.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "CloudBurst")]
    [System.Serializable]
    public class CloudBurstRmsMessage : CloudDataMessageBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CloudBurstRmsMessage" /> class.
        /// </summary>
        public CloudBurstRmsMessage()
            : base("BurstRms")
        {
            // Starts empty so payload entries can be added directly.
            this.Payload = new List<BurstRmsPayload>();
        }

        /// <summary>
        /// Gets the payload.
        /// </summary>
        [JsonProperty("payload")]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public IList<BurstRmsPayload> Payload { get; set; }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            // With three payloads this gives "BurstRms: tagA + 2 more". An empty list gives "no
            // data + 0 more" and a null list gives "empty".
            string message = "empty";
            if (this.Payload != null)
            {
                string temp = "no data";
                int remaining = this.Payload.Count;

                if (remaining > 0)
                {
                    // Only the first payload's tag is shown; the rest are counted.
                    temp = this.Payload[0].Tag;
                    remaining--;
                }

                message = $"{temp} + {remaining} more";
            }

            return $"{this.ContentType}: {message}";
        }
    }
}
