#define CODE_ANALYSIS

using System.ServiceModel;
using Framework.Interfaces.Faults;

namespace Framework.Interfaces.Configuration
{
    /// <summary>
    /// Represents a data store for configuration settings.
    /// </summary>
    [ServiceContract(Namespace=NamespaceInfo.NamespaceV1, Name = "ConfigurationService")]
    [ServiceKnownType(typeof(ConfigurationItem[]))]
    public interface IConfigurationService
    {
        /// <summary>
        /// Returns a ConfigurationItem instance matching the exact combination of  ConfigurationItem.ItemTypeName
        /// ItemIdentifier, and Key parameters received.
        /// </summary>
        /// <param name="itemTypeName">Name of item type as maintained in a ConfigurationItem</param>
        /// <param name="itemIdentifier">Unique identifier of an object for which a setting is to be persisted.</param>
        /// <param name="key">Unique length-limited representation of a persisted value.</param>
        /// <returns>The matching ConfigurationItem.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        ConfigurationItem GetConfigurationsByItemTypeAndIdentifierAndKey(
            string itemTypeName,
            string itemIdentifier,
            string key);

        /// <summary>
        /// Returns an array of ConfigurationItem objects matching all supplied ConfigurationItem.ItemTypeName
        /// and ItemIdentifier values.
        /// </summary>
        /// <param name="itemTypeName">Name of item type as maintained in a ConfigurationItem</param>
        /// <param name="itemIdentifier">Unique identifier of an object for which a setting is to be persisted.</param>
		[OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        ConfigurationItem[] GetConfigurationsByItemTypeAndIdentifier(
            string itemTypeName, 
            string itemIdentifier);

        /// <summary>
        /// Returns an array of ConfigurationItem objects matching a supplied ConfigurationItem.ItemTypeName
        /// value.
        /// </summary>
        /// <param name="itemTypeName">Name of item type as maintained in a ConfigurationItem</param>
        /// <returns>Matching ConfigurationItems.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        ConfigurationItem[] GetConfigurationsByItemType(string itemTypeName);

        /// <summary>
        /// Returns an array of ConfigurationItem objects matching a supplied ConfigurationItem.ItemIdentifier
        /// value.
        /// </summary>
        /// <param name="itemIdentifier">Unique identifier of an object for which a setting is to be persisted.</param>
        /// <returns>Matching ConfigurationItesm.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        ConfigurationItem[] GetConfigurationsByIdentifier(string itemIdentifier);

        /// <summary>
        /// Returns an array of all preferences in the underlying data store.
        /// </summary>
        /// <returns>All records in the underlying preferences data store.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        ConfigurationItem[] GetAllConfigurations();

        /// <summary>
        /// Adds an existing or a new ConfigurationItem (key) and value to the data store.
        /// </summary>
        /// <param name="configurationItems">User and application preference objects used to get values
        /// from the underlying data store.</param>
		[OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        void SaveConfigurations(ConfigurationItem[] configurationItems);

        /// <summary>
        /// Gets a connection string from the data store based on the supplied data store identifier.
        /// </summary>
        /// <param name="dataStoreIdentifier">The connection identifier to use in selecting a connection string.</param>
        /// <returns>String containing a valid connection string loaded from the data store.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        string GetConnectionString(string dataStoreIdentifier);

        /// <summary>
        /// Removes all configuration settings for supplied identifier within the given item type.
        /// </summary>
        /// <param name="itemTypeName">Type of item (e.g. - User or Device, Model, etc.)</param>
        /// <param name="itemIdentifier">Unique identifier of the specific item for which configuration
        /// settings are to be removed from the store.</param>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        void RemoveConfigurationsByItemTypeAndIdentifier(
            string itemTypeName,
            string itemIdentifier);

        /// <summary>
        /// Removes all configuration settings for all items of the given type.
        /// </summary>
        /// <param name="itemTypeName">Type of item (e.g. - User or Device, Model, etc.)</param>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        void RemoveConfigurationsByItemType(string itemTypeName);

        /// <summary>
        /// Removes a configuration setting from the store based on a item type, the identifier of the object
        /// associated with that type, and a unique setting key within that collection of settings.
        /// </summary>
        /// <param name="itemTypeName">Type of item (e.g. - User or Device, Model, etc.)</param>
        /// <param name="itemIdentifier">Unique identifier of the specific item for which configuration
        /// settings are to be removed from the store.</param>
        /// <param name="key">Unique name of the ConfigurationItem within the collection of configuration
        /// settings for the object identified.</param>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        void RemoveConfigurationByItemTypeAndIdentifierAndKey(string itemTypeName, string itemIdentifier, string key);
    }
}
