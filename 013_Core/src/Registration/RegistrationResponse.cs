namespace DraveDex.Cloud.Core.Registration
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    using Newtonsoft.Json;

    /// <summary>
    /// Encapsulates the value returned by the registration process.
    /// </summary>
    public class RegistrationResponse
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RegistrationResponse"/> class.
        /// </summary>
        public RegistrationResponse()
        {
            // All three maps start empty, so a response missing "tokens", "addresses" or
            // "settings" still gives empty dictionaries instead of null.
            this.Tokens = new Dictionary<string, string>();
            // Keys use the default case-sensitive comparison, so lookups must match the names
            // exactly as sent.
            this.Addresses = new Dictionary<string, string>();
            // Settings values are kept as strings. Any numeric or boolean setting has to be parsed
            // by the reader.
            this.Settings = new Dictionary<string, string>();
        }

        /// <summary>
        /// Gets or sets the version of the response.
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; } = "1.0";

        /// <summary>
        /// Gets or sets the registered device ID of the site on the back-end service.
        /// </summary>
        [JsonProperty("siteDeviceId")]
        public string SiteDeviceId { get; set; }

        /// <summary>
        /// Gets or sets the site ID from the back-end service.
        /// </summary>
        [JsonProperty("siteId")]
        public string SiteId { get; set; }

        /// <summary>
        /// Gets or sets the IoT hub connection string for the site.
        /// </summary>
        [JsonProperty("connectionString")]
        public string ConnectionString { get; set; }

        /// <summary>
        /// Gets or sets the status value returned from the registration request.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Gets a map of identifiers to certificate thumbprint values.
        /// </summary>
        /// <value>
        /// The tokens.
        /// </value>
        [JsonProperty("tokens")]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public Dictionary<string, string> Tokens { get; set; }

        /// <summary>
        /// Gets a map of names to host addresses.
        /// </summary>
        [JsonProperty("addresses")]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public Dictionary<string, string> Addresses { get; set; }

        /// <summary>
        /// Gets a name-value list for agent settings.
        /// </summary>
        [JsonProperty("settings")]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public Dictionary<string, string> Settings { get; set; }
    }
}
