/*
 * Configuration section named retryConfiguration whose retrySettings child holds the named retry
 * settings entries that RetrySettingsManager reads.
 */
using System.Configuration;

namespace Framework.Common.ClientServices
{
    public class RetryConfigurationSection : ConfigurationSection
    {
        public const string RetryConfigurationSectionName = "retryConfiguration";
        private const string RETRY_ELEMENT = "retrySettings";

        [ConfigurationProperty(RETRY_ELEMENT)]
        public RetrySettingsCollection RetrySettings
        {
            get { return (RetrySettingsCollection)base[RETRY_ELEMENT]; }
        }
    }
}
