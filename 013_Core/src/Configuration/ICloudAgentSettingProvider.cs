namespace DraveDex.Cloud.Core.Configuration
{
    using System.Collections.ObjectModel;
    using System.Security;

    /// <summary>
    /// Interface for the cloud agent settings provider
    /// </summary>
    public interface ICloudAgentSettingProvider
    {
        /// <summary>
        /// Gets the value of the setting.
        /// </summary>
        /// <param name="settingName">Name of the setting.</param>
        /// <returns>The setting value</returns>
        string GetValue(string settingName);

        /// <summary>
        /// Sets the value of the setting.
        /// </summary>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="System.InvalidOperationException">If the agent configuration cannot be saved; generally because this is a read-only configuration</exception>
        void SetValue(string settingName, string value);

        /// <summary>
        /// Gets a named access token for the agent.
        /// </summary>
        /// <param name="tokenName">Name of the token.</param>
        /// <returns>the token value</returns>
        SecureString GetAccessToken(string tokenName);

        /// <summary>
        /// Sets a named access token for the agent.
        /// </summary>
        /// <param name="tokenName">Name of the token.</param>
        /// <param name="token">The token value.</param>
        /// <exception cref="System.InvalidOperationException">If the agent configuration cannot be saved; generally because this is a symetric key created for the agent
        /// and there is not a policy for the agent to set the key</exception>
        void SetAccessToken(string tokenName, string token);

        /// <summary>
        /// Gets the value of the setting.
        /// </summary>
        /// <param name="addressName">Name of the setting.</param>
        /// <returns>The address</returns>
        string GetAddress(string addressName);

        /// <summary>
        /// Updates the value of the named address.
        /// </summary>
        /// <param name="addressName">Name of the setting.</param>
        /// <param name="address">The value.</param>
        /// <exception cref="System.InvalidOperationException">If the agent configuration cannot be saved; generally because this is a read-only configuration</exception>
        void SetAddress(string addressName, string address);

        /// <summary>
        /// List all the agent tokens.
        /// The token names can be passed into the Get/Set functions to interact
        /// with a specific token
        /// </summary>
        /// <returns>The read only collection of token names</returns>
        ReadOnlyCollection<string> ListTokens();

        /// <summary>
        /// List all the agent addresses.
        /// The addresses are returned as name value pairs. Names of the addresses can be passed into the Get/Set functions to interact
        /// with a specific setting.
        /// </summary>
        /// <returns>The read only collection of specific settings</returns>
        ReadOnlyDictionary<string, string> ListAddresses();

        /// <summary>
        /// List all the agent settings.
        /// The settings are returned as name value pairs. Names of the settings can be passed into the Get/Set functions to interact
        /// with a specific setting.
        /// </summary>
        /// <returns>The read only collection of specific settings</returns>
        ReadOnlyDictionary<string, string> ListSettings();
    }
}
