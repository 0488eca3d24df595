// Stands in for the product's configuration service (IConfigurationService), which is not in this tree (Framework.Common
// has only a development target, XmlConfigurationService): it keeps the configuration items that the test or example gives it.
namespace Framework.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Framework.Interfaces.Configuration;

    /// <summary>
    /// The configuration service operations that Framework.Common calls, over the items in <see cref="Items"/>.
    /// </summary>
    public class ConfigurationService : IConfigurationService
    {
        public ConfigurationService()
        {
            Items = new List<ConfigurationItem>();
        }

        /// <summary>Gets the configuration items held.</summary>
        public List<ConfigurationItem> Items { get; private set; }

        /// <summary>The item of the type, identifier and key, or <c>null</c>.</summary>
        public ConfigurationItem GetConfigurationsByItemTypeAndIdentifierAndKey(string itemTypeName, string itemIdentifier, string key)
        {
            return Items.FirstOrDefault(i => i.ItemType == itemTypeName && i.Identifier == itemIdentifier && i.Key == key);
        }

        public ConfigurationItem[] GetConfigurationsByItemTypeAndIdentifier(string itemTypeName, string itemIdentifier)
        {
            return Items.Where(i => i.ItemType == itemTypeName && i.Identifier == itemIdentifier).ToArray();
        }

        /// <summary>Sets the value of each item, adding those not held yet.</summary>
        public void SaveConfigurations(ConfigurationItem[] configurationItems)
        {
            foreach (var item in configurationItems)
            {
                RemoveConfigurationByItemTypeAndIdentifierAndKey(item.ItemType, item.Identifier, item.Key);
                Items.Add(item);
            }
        }

        public void RemoveConfigurationByItemTypeAndIdentifierAndKey(string itemTypeName, string itemIdentifier, string key)
        {
            Items.RemoveAll(i => i.ItemType == itemTypeName && i.Identifier == itemIdentifier && i.Key == key);
        }

        public ConfigurationItem[] GetConfigurationsByItemType(string itemTypeName) => Items.Where(i => i.ItemType == itemTypeName).ToArray();

        public ConfigurationItem[] GetConfigurationsByIdentifier(string itemIdentifier) { throw new NotSupportedException(); }

        public ConfigurationItem[] GetAllConfigurations() { throw new NotSupportedException(); }

        public string GetConnectionString(string dataStoreIdentifier) { throw new NotSupportedException(); }

        public void RemoveConfigurationsByItemTypeAndIdentifier(string itemTypeName, string itemIdentifier) { throw new NotSupportedException(); }

        public void RemoveConfigurationsByItemType(string itemTypeName) { throw new NotSupportedException(); }
    }
}
