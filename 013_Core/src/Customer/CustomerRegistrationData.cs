namespace DraveDex.Cloud.Core.Customer
{
    using Newtonsoft.Json;

    /// <summary>
    /// Contains data needed for customer-driven registration.
    /// </summary>
    public class CustomerRegistrationData
    {
        /// <summary>
        /// Nested objects are created up front so callers can set fields without null checks, and
        /// serialization writes empty objects instead of nulls. IsRegistrationEnabled is marked
        /// JsonIgnore, so it never reaches the JSON.
        /// </summary>
        public CustomerRegistrationData()
        {
            this.Customer = new CustomerDetails();
            this.ServiceProvider = new ServiceProvider();
        }

        /// <summary>
        /// Gets or sets the version for kiosk content and layout.
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; } = "1.0";

        /// <summary>
        /// Gets or sets operating company details.
        /// </summary>
        [JsonProperty("customer")]
        public CustomerDetails Customer { get; set; }

        /// <summary>
        /// Gets or sets service provider information if configured.
        /// </summary>
        [JsonProperty("provider")]
        public ServiceProvider ServiceProvider { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether register button should be enabled.
        /// </summary>
        [JsonIgnore]
        public bool IsRegistrationEnabled { get; set; }
    }
}
