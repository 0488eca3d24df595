using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using Microsoft.Win32;
using ValreNex.Configuration;
using ValreNex.SystemLog;
using DraveDex.Cloud.Core.Configuration;

namespace DraveDex.Cloud.Agent.Pme
{
    /// <summary>
    ///     A settings provider for the Cloud Agent, using PMX registry services.
    /// </summary>
    /// <seealso cref="RegistryConfigurationBase" />
    /// <seealso cref="ICloudAgentSettingProvider" />
    public class PmeCloudAgentSettings : RegistryConfigurationBase, ICloudAgentSettingProvider
    {
        /// <summary>
        /// The log target
        /// </summary>
        private const string LOG_TARGET = "Cloud Agent Settings";

        /// <summary>
        /// The setting sub key
        /// </summary>
        private const string SETTING_SUB_KEY = "Settings";

        /// <summary>
        /// The token sub key
        /// </summary>
        private const string TOKEN_SUB_KEY = "Tokens";

        /// <summary>
        /// The address sub key
        /// </summary>
        private const string ADDRESS_SUB_KEY = "Addresses";

        /// <summary>
        ///     Initializes a new instance of the <see cref="PmeCloudAgentSettings" /> class.
        /// </summary>
        public PmeCloudAgentSettings()
            : this(new ProductRegistry())
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="PmeCloudAgentSettings" /> class.
        /// </summary>
        /// <param name="registry">The registry.</param>
        public PmeCloudAgentSettings(IProductRegistry registry)
            : base(registry)
        {
        }

        /// <summary>
        ///     Gets the value of a setting.
        /// </summary>
        /// <param name="settingName"> Name of the setting.</param>
        /// <returns> System.String. Or Configuration Setting in App.exe.config</returns>
        public string GetValue(string settingName)
        {
            // The registry value wins. The app config entry is used only when the registry returns
            // null, which is the default passed here.
            return GetRegistryValue(SETTING_SUB_KEY, settingName, null) ?? ConfigurationManager.AppSettings[settingName];
        }

        /// <summary>
        ///     Sets the value of a setting.
        /// </summary>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="value">The value.</param>
        public void SetValue(string settingName, string value)
        {
            // A null value deletes the registry entry instead of writing one.
            SetRegistryValue(SETTING_SUB_KEY, settingName, value);
        }

        /// <summary>
        ///     Gets the access token.
        /// </summary>
        /// <param name="tokenName"> Name of the token.</param>
        /// <returns> Input string converted to System.Security.SecureString.</returns>
        public SecureString GetAccessToken(string tokenName)
        {
            // Tokens are kept encrypted under "Cloud Agent\Tokens", apart from plain settings and
            // addresses.
            string tokenPath = GetSettingTypeSubkey(TOKEN_SUB_KEY);
            return GetEncryptedValue(tokenPath, tokenName);
        }

        /// <summary>
        ///     Sets the access token.
        /// </summary>
        /// <param name="tokenName">Name of the token.</param>
        /// <param name="token">The token.</param>
        public void SetAccessToken(string tokenName, string token)
        {
            string tokenPath = GetSettingTypeSubkey(TOKEN_SUB_KEY);

            // Only null removes the token; an empty string is still written encrypted.
            if (token == null)
            {
                Registry.DeleteValue(tokenPath, tokenName);
                return;
            }

            SetEncryptedValue(tokenPath, tokenName, token);
        }

        /// <summary>
        ///     Gets the address.
        /// </summary>
        /// <param name="addressName"> Name of the address.</param>
        /// <returns> System.String.</returns>
        public string GetAddress(string addressName)
        {
            // Returns null when the address is absent; there is no app config fallback for
            // addresses.
            return GetRegistryValue(ADDRESS_SUB_KEY, addressName, null);
        }

        /// <summary>
        ///     Sets the address.
        /// </summary>
        /// <param name="addressName">Name of the address.</param>
        /// <param name="address">The address.</param>
        public void SetAddress(string addressName, string address)
        {
            SetRegistryValue(ADDRESS_SUB_KEY, addressName, address);
        }

        /// <summary>
        ///     Lists the tokens.
        /// </summary>
        /// <returns> ReadOnlyCollection&lt;System.String&gt;.</returns>
        public ReadOnlyCollection<string> ListTokens()
        {
            // Names come back sorted; see GetValueNamesForSettingType.
            return new ReadOnlyCollection<string>(GetValueNamesForSettingType(TOKEN_SUB_KEY));
        }

        /// <summary>
        ///     Lists the addresses.
        /// </summary>
        /// <returns> ReadOnlyDictionary&lt;System.String, System.String&gt;.</returns>
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "Intended collection type.")]
        public ReadOnlyDictionary<string, string> ListAddresses()
        {
            // Each value is read by a separate registry lookup after the names are listed.
            List<string> addressNames = GetValueNamesForSettingType(ADDRESS_SUB_KEY);
            Dictionary<string, string> values = new Dictionary<string, string>();

            foreach (string addressName in addressNames)
            {
                string value = GetRegistryValue(ADDRESS_SUB_KEY, addressName, null);
                values[addressName] = value;
            }

            return new ReadOnlyDictionary<string, string>(values);
        }

        /// <summary>
        ///     Lists all available settings.
        /// </summary>
        /// <returns>
        /// If there are settings, collection with each element containing a Dictionary entry of valueName loaded in settingsList and value of element of settingList.
        /// Else, the collection doesn't have any elements.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "Intended collection type.")]
        public ReadOnlyDictionary<string, string> ListSettings()
        {
            // Unlike GetValue, this lists only registry values; app config entries are not
            // included.
            List<string> settingNames = GetValueNamesForSettingType(SETTING_SUB_KEY);
            Dictionary<string, string> values = new Dictionary<string, string>();

            foreach (string settingName in settingNames)
            {
                string value = GetRegistryValue(SETTING_SUB_KEY, settingName, null);
                values[settingName] = value;
            }

            return new ReadOnlyDictionary<string, string>(values);
        }

        /// <summary>
        ///     Gets the name of the value for setting type.
        /// </summary>
        /// <param name="typeSubkey">The type subkey.</param>
        /// <returns> List&lt;System.String&gt;.</returns>
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "Intended collection type.")]
        private List<string> GetValueNamesForSettingType(string typeSubkey)
        {
            string settingSubKey = GetSettingTypeSubkey(typeSubkey);
            string keyPath = Registry.GetKeyPath(settingSubKey);
            List<string> valueNames = new List<string>();

            // The list is filled inside the callback. Sort uses the default string comparer, which
            // is culture-sensitive.
            AccessRegistryKey(
                keyPath,
                regKey =>
                {
                    string[] names = regKey.GetValueNames();
                    valueNames.AddRange(names);
                    valueNames.Sort();
                });

            return valueNames;
        }

        /// <summary>
        ///     Gets the setting type subkey.
        /// </summary>
        /// <param name="typeSubkey">The type subkey.</param>
        /// <returns>System.String.</returns>
        /// <exception cref="ArgumentNullException">typeSubkey</exception>
        private static string GetSettingTypeSubkey(string typeSubkey)
        {
            // An empty string is rejected too, and it also raises ArgumentNullException.
            if (string.IsNullOrEmpty(typeSubkey))
            {
                throw new ArgumentNullException("typeSubkey");
            }
            // For example, "Tokens" becomes "Cloud Agent\Tokens".
            return $"Cloud Agent\\{typeSubkey}";
        }

        /// <summary>
        ///     Gets the registry value.
        /// </summary>
        /// <param name="typeSubkey">The type subkey.</param>
        /// <param name="valueName"> Name of the value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns> System.String.</returns>
        private string GetRegistryValue(string typeSubkey, string valueName, string defaultValue)
        {
            string settingSubKey = GetSettingTypeSubkey(typeSubkey);
            return Registry.GetRegistryValue(settingSubKey, valueName, defaultValue);
        }

        /// <summary>
        ///     Sets the registry value.
        /// </summary>
        /// <param name="typeSubkey">The type subkey.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="value">The value.</param>
        private void SetRegistryValue(string typeSubkey, string valueName, string value)
        {
            string settingSubKey = GetSettingTypeSubkey(typeSubkey);

            // A null value means delete. A failed delete is only logged as a diagnostic; no
            // exception reaches the caller.
            if (value == null)
            {
                if (!Registry.DeleteValue(settingSubKey, valueName))
                {
                    Logger.WriteDiagnostic(LOG_TARGET, $"Could not delete settings value '{valueName}' from '{typeSubkey}'.");
                }
                return;
            }

            // A failed write is logged as a diagnostic and not thrown, so callers cannot tell from
            // this method whether it was stored.
            if (!Registry.SetValue(settingSubKey, valueName, value, true))
            {
                Logger.WriteDiagnostic(LOG_TARGET, $"Could not update settings value '{valueName}' from '{typeSubkey}'.");
            }
        }
    }
}
