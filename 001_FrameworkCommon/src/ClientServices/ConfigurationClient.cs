using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Framework.Common.Factory;
using Framework.Interfaces.Configuration;

namespace Framework.Common.ClientServices
{
    /// <summary>
    /// Provides client access to the Configuration service.
    /// </summary>
    public class ConfigurationClient : ServiceFactory
    {
        /// <summary>
        /// Identifies the System user.
        /// </summary>
        public const string SystemSettingUserId = "GlobalSetting";

        /// <summary>
        /// Also treated as a system setting user id by IsSystemSettingUserId, alongside
        /// SystemSettingUserId.
        /// </summary>
        private const string LEGACY_SYSTEM_USERID = "00000000-0000-0000-0000-000000000000";

        private IConfigurationService _configuration;

        #region constructors

        /// <summary>
        /// Constructs a new ConfigurationClient for the specified SaltLocation.
        /// </summary>
        /// <param name="location">SaltLocation string</param>
        /// <exception cref="ArgumentNullException">If SaltLocation is not provided.</exception>
        public ConfigurationClient(string location) : base(location) { }

        #endregion

        #region properties

        /// <summary>
        /// Provides direct access to the <see cref="IConfigurationService" /> Configuration service.
        /// </summary>
        /// <seealso cref="IConfigurationService" />
        public IConfigurationService ConfigurationService
        {
            // Resolved on first access and then reused for the life of this client.
            get { return _configuration ?? (_configuration = ResolveService<IConfigurationService>()); }
        }

        #endregion

        #region class methods

        /// <summary>
        /// Gets all application settings for the specified SaltLocation.
        /// </summary>
        /// <param name="itemIdentifier">A SaltLocation string, or the programId for WCS.</param>
        /// <returns>Collection of ConfigurationItems, a count of zero if nothing is found.</returns>
        /// <exception cref="ArgumentNullException">Thrown if SaltLocation is either null or empty.</exception>
        public IEnumerable<ConfigurationItem> GetConfiguration(string itemIdentifier)
        {
            // Location is passed as the item type and itemIdentifier as the identifier. ToList
            // reads the service result fully before returning.
            return ConfigurationService.GetConfigurationsByItemTypeAndIdentifier(Location, itemIdentifier).ToList();
        }

        /// <summary>
        /// Gets all system, factory and user settings for the specified identifier (SaltLocation or proceedingId).
        /// </summary>
        /// <param name="itemIdentifier">A SaltLocation string, or the programId for WCS.</param>
        /// <returns>A Dictionary&lt;string,ConfigurationItem&gt; where the key is the configurationItem 'Key' and the value is the ConfigurationItem, a count of zero if nothing is found.</returns>
        /// <exception cref="ArgumentNullException">Thrown if SaltLocation is either null or empty.</exception>
        public IDictionary<string, ConfigurationItem> GetConfigurationAsDictionary(string itemIdentifier)
        {
            // Precedence per key is user over system over factory, whatever order the service
            // returns them in. For example, factory, user and system items for "Theme" give the
            // user item; factory then system give the system item; system then factory keep the
            // system item.
            var items = GetConfiguration(itemIdentifier).ToList();
            // The item count is an upper bound on the number of distinct keys, so the dictionary
            // never has to grow.
            IDictionary<string, ConfigurationItem> results =
                new Dictionary<string, ConfigurationItem>(items.Count);

            foreach (var item in items)
            {
                // A null item Key makes TryGetValue throw ArgumentNullException.
                ConfigurationItem currentValue;

                //If the item is not in the dictionary
                //  then add it to the dictionary
                if (!results.TryGetValue(item.Key, out currentValue))
                {
                    // The first item seen for a key is kept whatever its kind, so a lone factory
                    // setting is returned as is.
                    results.Add(item.Key, item);
                    continue;
                }

                //If the item is a user setting
                //  then update the dictionary value with user setting
                if (IsUserSetting(item))
                {
                    // Any user setting replaces the current entry, so when a key has several user
                    // settings the last one returned wins.
                    results[item.Key] = item;
                    continue;
                }

                //Alright, at this point we know there is an item
                //that already exists in the collection and what we
                //currently have is not a user setting

                //If item is a system setting, and we already have a
                //factory setting, then override
                if (IsSystemSettingUserId(item.UserId) &&
                    IsFactorySettingUserId(currentValue.UserId))
                    results[item.Key] = item;
            }

            // Empty when the service returns no items.
            return results;
        }

        /// <summary>
        /// Save Configuration (<see cref="ConfigurationItem"/> items) on application data store.
        /// </summary>
        /// <param name="configurationItemValues">Collection of ConfigurationItems, containing keys and new values.</param>
        public void SaveConfiguration(IEnumerable<ConfigurationItem> configurationItemValues)
        {
            // ToArray enumerates the input once before the call, and throws ArgumentNullException
            // for a null collection.
            ConfigurationService.SaveConfigurations(configurationItemValues.ToArray());
        }

        /// <summary>
        /// Removes configuration for Location and Key specified.
        /// </summary>
        /// <param name="itemIdentifier">A SaltLocation string, targeting a method, parameter object.</param>
        /// <param name="key">String representing the key name.</param>
        /// <exception cref="ArgumentException">Thrown if SaltLocation is either null or empty.</exception>
        public void RemoveConfiguration(string itemIdentifier, string key)
        {

            ConfigurationService.RemoveConfigurationByItemTypeAndIdentifierAndKey(Location, itemIdentifier, key);
        }

        /// <summary>
        /// This method attempts to retrieve the specified setting@Location[key]. If the specified setting does not
        /// exist, returns/casts <paramref name="defaultValue"/> to type T.
        /// </summary>
        /// <typeparam name="T">type to cast retrieved/default value.</typeparam>
        /// <param name="group"></param>
        /// <param name="key">The appsetting key.</param>
        /// <param name="defaultValue">The default value to use if the appsetting key is missing.</param>
        /// <returns>The appSetting value (if found) or defaultValue if the appsetting is not found.</returns>
        public T GetSetting<T>(string group, string key, T defaultValue)
        {
            // Returned unchanged when no item exists; no conversion is applied to it.
            var result = defaultValue;

            // group is passed as the identifier within the item type given by Location.
            var item = ConfigurationService.GetConfigurationsByItemTypeAndIdentifierAndKey(Location, group, key);

            // if the sought values were originally stored as a string,
            // we still need to convert them in this manner.
            if (item != null) result = (T)Convert.ChangeType(item.Value, typeof(T), CultureInfo.InvariantCulture);
            // A stored value that cannot be converted to T makes Convert.ChangeType throw rather
            // than fall back to defaultValue. InvariantCulture means a stored "1.5" reads as 1.5
            // under any thread culture.
            return result;
        }

        /// <summary>
        /// This method attempts to retrieve the specified setting@Location[key].  If the specified setting does not
        /// exist, returns/casts defaultValue to type T.
        /// </summary>
        /// <typeparam name="T">type to cast retrieved/default value.</typeparam>
        /// <param name="group"></param>
        /// <param name="key">The appsetting key.</param>
        /// <param name="defaultValue">The default value to use if the appsetting key is missing.</param>
        /// <param name="description">The human readable configuration description to use if there is not already an configuration item saved and we create and save a default configuration item.</param>
        /// <param name="createIfNotExist">When true, this will create and save a configuration item with the provided description and default value in the case that there is not already a configuration item configured with the provided Location and key.</param>
        /// <returns>The appSetting value (if found) or defaultValue if the appsetting is not found.</returns>
        public T GetSetting<T>(string group, string key, T defaultValue, string description, bool createIfNotExist)
        {
            var result = defaultValue;
            var item = ConfigurationService.GetConfigurationsByItemTypeAndIdentifierAndKey(Location, group, key);
            // if the sought values were originally stored as a string,
            // we still need to convert them in this manner.
            if (item != null)
                result = (T)Convert.ChangeType(item.Value, typeof(T), CultureInfo.InvariantCulture);
            else if (createIfNotExist)
                SaveSetting(group, key, description, result);
            // When the item was just created, this is defaultValue as passed, not a value read
            // back from the store.
            return result;
        }

        /// <summary>
        /// Saves a setting to the default (system generated) configuration.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="group"></param>
        /// <param name="key">ConfigurationItem Key.</param>
        /// <param name="description">ConfigurationItem Description.</param>
        /// <param name="value">ConfigurationItem Value (converted to a string).</param>
        public void SaveSetting<T>(string group, string key, string description, T value)
        {
            // Written with InvariantCulture so GetSetting's invariant ChangeType can read it back.
            // For example, 1.5 is stored as "1.5" and never as "1,5".
            var text = Convert.ToString(value, CultureInfo.InvariantCulture);
            var item = new ConfigurationItem(group, Location, key, description, null, text);
            ConfigurationService.SaveConfigurations(new[] { item });
        }

        #endregion

        private static bool IsFactoryOrSystemSetting(ConfigurationItem item)
        {
            if (item == null) throw new ArgumentNullException("item");
            // Factory (null) and system ids never overlap, so an item is at most one of the two.
            return IsFactorySettingUserId(item.UserId) ||
                   IsSystemSettingUserId(item.UserId);
        }

        private static bool IsUserSetting(ConfigurationItem item)
        {
            // Any user id that is neither null nor a system id counts as a user setting.
            return !IsFactoryOrSystemSetting(item);
        }

        /// <summary>
        /// NULL indicates a factory setting.
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        private static bool IsFactorySettingUserId(string userId)
        {
            return userId == null;
        }

        private static bool IsSystemSettingUserId(string userId)
        {
            // The comparison is case-sensitive. A null userId matches neither constant, so a
            // factory setting is never also a system setting.
            if (SystemSettingUserId.Equals(userId, StringComparison.InvariantCulture) ||
                LEGACY_SYSTEM_USERID.Equals(userId, StringComparison.InvariantCulture))
                return true;

            return false;
        }

    }
}
