using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Framework.Interfaces.Registration
{
    /// <summary>
    /// Registration Information string for PME registration
    /// </summary>
    [Serializable]
    public class RegistrationInformation
    {
        /// <summary>
        /// The configuration Item
        /// </summary>
        public const string ConfigurationItemType = "Registration";

        /// <summary>
        /// Gets the name of the configuration item.
        /// </summary>
        [JsonIgnore]
        public string ConfigurationItem => GetType().Name;

        /// <summary>
        /// Gets or sets the registered BFO account id
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Bfo")]
        [JsonIgnore]
        public string BfoAccountId { get; set; }

        /// <summary>
        /// Gets or sets the registered PME company name.
        /// </summary>
        [JsonProperty("customer-company")]
        public string CustomerCompany { get; set; }

        /// <summary>
        /// Gets or sets the contract id used for registration
        /// </summary>
        [JsonIgnore]
        public string ContractId { get; set; }

        /// <summary>
        /// Gets or sets the customers city name.
        /// </summary>
        [JsonProperty("customer-city")]
        public string CustomerCity { get; set; }

        /// <summary>
        /// Gets or sets the customers site name
        /// </summary>
        [JsonProperty("customer-site")]
        public string CustomerSite { get; set; }

        /// <summary>
        /// Gets or sets the customers region name
        /// </summary>
        [JsonProperty("customer-region")]
        public string CustomerRegion { get; set; }

        /// <summary>
        /// Gets or sets the customers country name.
        /// </summary>
        [JsonProperty("customer-country")]
        public string CustomerCountry { get; set; }

        /// <summary>
        /// Gets or sets the customers postal code.
        /// </summary>
        [JsonProperty("customer-postal-code")]
        public string CustomerPostalCode { get; set; }

        /// <summary>
        /// Gets or sets the customers email address.
        /// </summary>
        [JsonProperty("customer-email")]
        public string CustomerEmail { get; set; }

        /// <summary>
        /// Gets or sets the provider company name.
        /// </summary>
        [JsonProperty("provider-company")]
        public string ProviderCompany { get; set; }

        /// <summary>
        /// Gets or sets the providers telephone number.
        /// </summary>
        [JsonProperty("provider-telephone")]
        public string ProviderTelephone { get; set; }

        /// <summary>
        /// Gets or sets the providers email address
        /// </summary>
        [JsonProperty("provider-email")]
        public string ProviderEmail { get; set; }

        /// <summary>
        /// Gets or sets the providers web site.
        /// </summary>
        [JsonProperty("provider-website")]
        public string ProviderWebsite { get; set; }

        /// <summary>
        /// Gets or sets whether or not registration status, which means allowed to create new accounts
        /// </summary>
        [JsonProperty("registration-enabled")]
        public string RegistrationEnabled { get; set; }
    }
}
