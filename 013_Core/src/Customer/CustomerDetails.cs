namespace DraveDex.Cloud.Core.Customer
{
    using Newtonsoft.Json;

    /// <summary>
    /// Operating company.
    /// </summary>
    public class CustomerDetails
    {
        /// <summary>
        /// Gets or sets customer's registered legal entity name.
        /// </summary>
        [JsonProperty("customer-company")]
        public string Company { get; set; }

        /// <summary>
        /// Gets or sets customer's work city.
        /// </summary>
        [JsonProperty("customer-city")]
        public string City { get; set; }

        /// <summary>
        /// Gets or sets customer's requested site name.
        /// </summary>
        [JsonProperty("customer-site")]
        public string Site { get; set; }

        /// <summary>
        /// Gets or sets specific region within a country.
        /// </summary>
        [JsonProperty("customer-region")]
        public string Region { get; set; }

        /// <summary>
        /// Gets or sets customer's country.
        /// </summary>
        [JsonProperty("customer-country")]
        public string Country { get; set; }

        /// <summary>
        /// Gets or sets customer's postel/ZIP code
        /// </summary>
        [JsonProperty("customer-postal-code")]
        public string PostalCode { get; set; }

        /// <summary>
        /// Gets or sets primary email address of person responsible for account.
        /// </summary>
        [JsonProperty("customer-email")]
        public string Email { get; set; }
    }
}
