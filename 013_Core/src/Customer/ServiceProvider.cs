namespace DraveDex.Cloud.Core.Customer
{
    using Newtonsoft.Json;

    /// <summary>
    /// Details about the service provider.
    /// </summary>
    public class ServiceProvider
    {
        /// <summary>
        /// Gets or sets the company name used to register the service.
        /// </summary>
        [JsonProperty("provider-company")]
        public string Company { get; set; }

        /// <summary>
        /// Gets or sets a customer support telephone number.
        /// </summary>
        [JsonProperty("provider-telephone")]
        public string Telephone { get; set; }

        /// <summary>
        /// Gets or sets a email address for customer support.
        /// </summary>
        [JsonProperty("provider-email")]
        public string Email { get; set; }

        /// <summary>
        /// Gets or sets a URL to the service provider website.
        /// </summary>
        [JsonProperty("provider-website")]
        public string Website { get; set; }
    }
}
