namespace DraveDex.Cloud.Core.Configuration
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Configuration;
    using System.Security;

    /// <summary>
    /// Uses the configuration section to return the settings
    /// Note: Write is not implemented.
    /// </summary>
    public class ConfigurationManagerAgentSettings : ICloudAgentSettingProvider
    {
        /// <summary>
        /// Gets the value of the setting.
        /// </summary>
        /// <param name="settingName">Name of the setting.</param>
        /// <returns>The setting value</returns>
        public string GetValue(string settingName)
        {
            // AppSettings returns null for a key that is not present.
            return ConfigurationManager.AppSettings[settingName];
        }

        /// <summary>
        /// Sets the value of the setting. This provider is read-only, so nothing is written.
        /// </summary>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="value">The value.</param>
        public void SetValue(string settingName, string value)
        {
            // Don't support updating settings via this provider; not typical for config section to allow this
        }

        /// <summary>
        /// Gets a named access token for the agent.
        /// </summary>
        /// <param name="tokenName">Name of the token.</param>
        /// <returns>Always <b>null</b>.</returns>
        public SecureString GetAccessToken(string tokenName)
        {
            // This provider has no tokens, so callers must handle a null result.
            return null;
        }

        /// <summary>
        /// Sets a named access token for the agent.
        /// </summary>
        /// <param name="tokenName">Name of the token.</param>
        /// <param name="token">The token value.</param>
        public void SetAccessToken(string tokenName, string token)
        {
        }

        /// <summary>
        /// Gets the value of an address used by the agent settings.
        /// </summary>
        /// <param name="addressName">Name of the setting.</param>
        /// <returns>The address</returns>
        public string GetAddress(string addressName)
        {
            // No addresses come from the configuration file, so every lookup gives null.
            return null;
        }

        /// <summary>
        /// Sets the value of a named address used by the agent.
        /// </summary>
        /// <param name="addressName">Name of the setting.</param>
        /// <param name="address">The address.</param>
        public void SetAddress(string addressName, string address)
        {
        }

        /// <summary>
        /// List all the agent tokens.
        /// The token names can be passed into the Get/Set functions to interact
        /// with a specific token
        /// </summary>
        /// <returns>The read only collection of token names</returns>
        public ReadOnlyCollection<string> ListTokens()
        {
            // A new empty list is returned on each call, consistent with GetAccessToken always
            // returning null.
            return new ReadOnlyCollection<string>(new List<string>());
        }

        /// <summary>
        /// List all the agent addresses.
        /// </summary>
        /// <returns>The read only collection of address names</returns>
        public ReadOnlyDictionary<string, string> ListAddresses()
        {
            // Empty, so ConfigurationState never records address changes from this provider.
            return new ReadOnlyDictionary<string, string>(new Dictionary<string, string>());
        }

        /// <summary>
        /// List all the agent settings.
        /// The settings are returned. Names of the settings can be passed into the Get/Set functions to interact
        /// with a specific setting
        /// </summary>
        /// <returns>The read only collection of specific settings</returns>
        public ReadOnlyDictionary<string, string> ListSettings()
        {
            // Builds a copy on each call, so the result is a snapshot that will not follow later
            // configuration reloads.
            var settings = new Dictionary<string, string>();
            foreach (var key in ConfigurationManager.AppSettings.AllKeys)
            {
                // The indexer is used rather than Add, and AllKeys holds each key once.
                settings[key] = ConfigurationManager.AppSettings[key];
            }

            return new ReadOnlyDictionary<string, string>(settings);
        }
    }
}
