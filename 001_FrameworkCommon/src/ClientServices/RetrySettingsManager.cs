/*
 * Looks up one named retry policy in the application's retryConfiguration section. A missing
 * section or a missing named entry raises ConfigurationErrorsException, so a caller never receives
 * null.
 */
using System.Configuration;

namespace Framework.Common.ClientServices
{
    public static class RetrySettingsManager
    {
        public static RetrySettings TryGetRetrySettings(string retrySettingsName)
        {
            // The cast throws InvalidCastException if the section name is registered with a
            // different handler type.
            var retrySection = (RetryConfigurationSection)ConfigurationManager.GetSection(RetryConfigurationSection.RetryConfigurationSectionName);
            if (retrySection == null) throw new ConfigurationErrorsException(string.Format(ClientServicesResources.RetrySettingsManager_RetrySettingsSectionNotFound_1, RetryConfigurationSection.RetryConfigurationSectionName));
            var retrySettings = retrySection.RetrySettings.TryGet(retrySettingsName);
            if (retrySettings == null) throw new ConfigurationErrorsException(string.Format(ClientServicesResources.RetrySettingsManager_RetrySettingsNotFound_1, retrySettingsName));
            return retrySettings;
        }
    }
}
