using System.Collections.Generic;
using System.Linq;

using Framework.Common.ClientServices;
using Framework.Common.Time.Serialization;
using Framework.Interfaces.Configuration;

namespace Framework.Common.Time
{
    /// <summary>
    /// Stores each time dimension definition as a configuration item of type ConfigurationItemType.
    /// The identifier is the dimension type, the key is the DimensionId and the value is the
    /// serialized definition.
    /// </summary>
    public static class DimensionDefinitionConfiguration
    {
        /// <summary>
        /// Used both to open every ConfigurationClient and as the item type for saving and
        /// querying, so saved items are only found again under this same value.
        /// </summary>
        public const string ConfigurationItemType = "Time Dimension";

        /// <summary>
        /// Returns the entire list of dimension definitions from the ION.
        /// </summary>
        public static IReadOnlyCollection<DimensionDefinition> GetDimensionDefinitions()
        {
            var items = GetAllValues();
            var definitionList = new List<DimensionDefinition>();

            foreach (var item in items)
            {
                var dimension = DimensionSerializer.Deserialize(item);

                // After a Deserialization Process we should make sure we're pointing to the right DimensionType
                CleanDimensionType(dimension, dimension.DimensionType);
                definitionList.Add(dimension);
            }

            return definitionList;
        }

        /// <summary>
        /// Returns the list of dimension definitions from the ION filtered by dimension type.
        /// </summary>
        public static IReadOnlyCollection<DimensionDefinition> GetDimensionDefinitions(string dimensionType)
        {
            // The type is passed to the query as given, without lowercasing. The stored
            // DimensionType inside each definition is lowercased.
            var items = GetAllValues(dimensionType);
            var definitionList = new List<DimensionDefinition>();

            foreach (var item in items)
            {
                var dimension = DimensionSerializer.Deserialize(item);

                // After a Deserialization Process we should make sure we're pointing to the right DimensionType
                // Note that no strict review / comparison of values will be made
                // We simply adopt the user intended DimensionType instead of a potentially corrupted one
                CleanDimensionType(dimension, dimensionType);
                definitionList.Add(dimension);
            }

            return definitionList;
        }

        /// <summary>
        /// Returns the requested dimension definition based on its unique identifier.
        /// Returns null if no dimension definition is found matching the argument value.
        /// </summary>
        public static DimensionDefinition GetDimensionDefinition(string uniqueId)
        {
            DimensionDefinition dimension = null;

            // Searches every Time Dimension item regardless of type, so the first item whose key
            // matches wins.
            var item = GetValue(uniqueId);
            // A missing or empty stored value yields null rather than an exception.
            if (!string.IsNullOrEmpty(item))
            {
                dimension = DimensionSerializer.Deserialize(item);

                // After a Deserialization Process we should make sure we're pointing to the right DimensionType
                CleanDimensionType(dimension, dimension.DimensionType);
            }

            return dimension;
        }

        /// <summary>
        /// Saves the supplied a dimension definition.  If the dimension has a unique ID, will update
        /// the dimension with the matching ID.  Otherwise it will create a new dimension.
        /// </summary>
        public static DimensionDefinition SaveDimensionDefinition(DimensionDefinition dimensionDefinition, string dimensionType)
        {
            if (dimensionDefinition == null)
            {
                throw new System.ArgumentNullException("dimensionDefinition");
            }

            // If there is no DimensionId we should generate a new one
            if (string.IsNullOrEmpty(dimensionDefinition.DimensionId))
            {
                // The caller's object is modified in place and also returned, so the generated id
                // is visible to the caller.
                dimensionDefinition.DimensionId = System.Guid.NewGuid().ToString();
            }

            // If there is no DimensionName we should adopt the DimensionId
            if (string.IsNullOrEmpty(dimensionDefinition.DimensionName))
            {
                // Runs after the id step, so a definition with neither id nor name gets the new
                // GUID as its name too.
                dimensionDefinition.DimensionName = dimensionDefinition.DimensionId;
            }

            // Lowercases the type inside the payload before serializing. The identifier passed to
            // SaveSetting below keeps the caller's casing.
            CleanDimensionType(dimensionDefinition, dimensionType);

            var value = DimensionSerializer.Serialize(dimensionDefinition);
            // The name is stored as the item description.
            SaveSetting(dimensionType, dimensionDefinition.DimensionId, value, dimensionDefinition.DimensionName);

            return dimensionDefinition;
        }

        /// <summary>
        /// Removes the dimension definition from the ION.
        /// </summary>
        public static void RemoveDimensionDefinition(DimensionDefinition dimensionDefinition, string dimensionType)
        {
            if (dimensionDefinition == null)
            {
                throw new System.ArgumentNullException("dimensionDefinition");
            }

            RemoveDimensionDefinition(dimensionDefinition.DimensionId, dimensionType);
        }

        /// <summary>
        /// Removes the dimension definition from the ION matching the supplied uniqueId argument.
        /// </summary>
        public static void RemoveDimensionDefinition(string dimensionId, string dimensionType)
        {
            // The existence check is not limited to dimensionType. An unknown id returns silently
            // without calling RemoveSetting.
            var item = GetDimensionDefinition(dimensionId);
            if (item == null)
            {
                return;
            }

            RemoveSetting(dimensionType, dimensionId);
        }

        private static void CleanDimensionType(DimensionDefinition dimensionDefinition, string dimensionType)
        {
            // Null or empty becomes string.Empty; otherwise the value is lowercased invariantly,
            // e.g. "Fiscal" becomes "fiscal".
            dimensionDefinition.DimensionType = string.IsNullOrEmpty(dimensionType)
                ? string.Empty
                : dimensionType.ToLowerInvariant();
        }

        private static void SaveSetting(string identifier, string key, string value, string description)
        {
            ThrowIfInitializeFails();

            using (var client = new ConfigurationClient(ConfigurationItemType))
            {
                var item = new ConfigurationItem(identifier, ConfigurationItemType, key, description, null, value);
                client.SaveConfiguration(new[] {item});
            }
        }

        private static void RemoveSetting(string identifier, string key)
        {
            ThrowIfInitializeFails();

            using (var client = new ConfigurationClient(ConfigurationItemType))
            {
                client.RemoveConfiguration(identifier, key);
            }
        }

        private static string GetValue(string identifier, string key)
        {
            ThrowIfInitializeFails();

            IEnumerable<ConfigurationItem> items;
            using (var client = new ConfigurationClient(ConfigurationItemType))
            {
                items = client.GetConfiguration(identifier);
            }

            var matchingItem = items.FirstOrDefault(item => item.Key == key);
            return matchingItem == null ? null : matchingItem.Value;
        }

        private static string GetValue(string key)
        {
            // String equality here is ordinal and case-sensitive.
            var matchingItem = GetDimensionDefinitionConfigurationItems().FirstOrDefault(item => item.Key == key);

            return matchingItem == null ? null : matchingItem.Value;
        }

        private static IEnumerable<string> GetAllValues()
        {
            return GetDimensionDefinitionConfigurationItems().Select(item => item.Value);
        }

        private static IEnumerable<string> GetAllValues(string dimensionType)
        {
            return GetDimensionDefinitionConfigurationItems(dimensionType).Select(item => item.Value);
        }

        private static IEnumerable<ConfigurationItem> GetDimensionDefinitionConfigurationItems()
        {
            ThrowIfInitializeFails();

            // Get all of the configuration items of type 'Time Dimension'
            using (var client = new ConfigurationClient(ConfigurationItemType))
            {
                return client.ConfigurationService.GetConfigurationsByItemType(ConfigurationItemType);
            }
        }

        private static IEnumerable<ConfigurationItem> GetDimensionDefinitionConfigurationItems(string dimensionType)
        {
            ThrowIfInitializeFails();

            using (var client = new ConfigurationClient(ConfigurationItemType))
            {
                return client.ConfigurationService.GetConfigurationsByItemTypeAndIdentifier(ConfigurationItemType, dimensionType);
            }
        }

        private static bool TryInitialize()
        {
            // TryLoad is only attempted when the inventory is not already loaded.
            if (ServiceInventoryLoader.IsLoaded() || ServiceInventoryLoader.TryLoad())
            {
                return true;
            }

            return false;
        }

        private static void ThrowIfInitializeFails()
        {
            if (!TryInitialize())
            {
                // Every read, save and remove goes through this check, so all of them throw
                // InvalidOperationException when the service inventory cannot load.
                throw new System.InvalidOperationException("Dimension Configuration could not load the Service Inventory.");
            }
        }
    }
}
