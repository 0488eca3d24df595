using System.ComponentModel.Composition;
using System.Configuration;
using System.IO;
using System.Linq;
using Framework.Common.Exceptions;
using Framework.Common.Factory;
using Framework.Interfaces.Configuration;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.ServiceModel;
using System;

namespace Framework.Common.Configuration
{
    /// <summary>
    /// Reads and writes configuration data to and from an XML file.
    /// </summary>
    [FactoryDevelopmentTarget(typeof(IConfigurationService))]
    public class XmlConfigurationService : IConfigurationService
    {
        /// <summary>
        /// Construct the object for use.
        /// </summary>
        public XmlConfigurationService()
        {
            _exceptionAssistant = new ExceptionAssistant("XMLConfigurationAccess");

            var assemblyDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // The default file is Configuration.xml beside this assembly, not beside the entry
            // assembly. Setting the path loads the file straight away.
            ConfigurationFilePath = Path.Combine(assemblyDir??string.Empty, DEFAULT_CONFIG_FILE_NAME);
        }

        /// <summary>
        /// Sets the configuration file path.
        /// This file will be used to read and save configuration data.
        /// </summary>
        /// <exception cref="ArgumentNullException">When 'configurationFilePath' is null.</exception>
        public string ConfigurationFilePath
        {
            get { return _configFilePath; }
            set
            {
                _configFilePath = value;

                // open the file for access
                _file = new FileInfo(_configFilePath);
                // The document is cleared before loading. LoadFile leaves it untouched when the
                // file is missing, so without this a missing new file would keep the previous
                // file's contents.
                _document = null;

                // load the file into memory
                LoadFile(_file);
            }
        }

        /// <summary>
        /// Gets all configuration items matching the requested item type.
        /// </summary>
        /// <param name="itemTypeName">Type name of object being configured.</param>
        /// <returns> The configuration item values or null if no matching configuration value has been set.
        /// The object to be configured must use this method to obtain its own configuration
        /// settings.</returns>
        /// <exception cref="ArgumentNullException">When 'itemTypeName' is null.</exception>
        public ConfigurationItem[] GetConfigurationsByItemType(string itemTypeName)
        {
            if (itemTypeName == null)
            {
                throw new ArgumentNullException("itemTypeName");
            }
            // A null filter matches any value, so only the item type is compared here.
            return GetConfigurationElements(itemTypeName, null);
        }

        /// <summary>
        /// Gets all configuration items matching the requested item identifier.
        /// </summary>
        /// <param name="itemIdentifier">Unique identifier of object being configured.</param>        
        /// <returns> The configuration item values or null if no matching configuration value has been set.
        /// The object to be configured must use this method to obtain its own configuration
        /// settings.</returns>
        /// <exception cref="ArgumentNullException">When 'itemIdentifier' is null.</exception>
        public ConfigurationItem[] GetConfigurationsByIdentifier(string itemIdentifier)
        {
            if (itemIdentifier == null)
            {
                throw new ArgumentNullException("itemIdentifier");
            }
            return GetConfigurationElements(null, itemIdentifier);
        }

        /// <summary>
        /// Gets a configuration item matching the requested item type, requested item identifier and
        /// requested key.
        /// </summary>
        /// <param name="itemTypeName">Type name of object being configured.</param>
        /// <param name="itemIdentifier">Unique identifier of object being configured.</param>
        /// <param name="key">The key for the requested value.</param>
        /// <returns> The configuration item values or null if no matching configuration value is found.
        /// The object to be configured must use this method to obtain its own configuration
        /// settings.</returns>
        /// <exception cref="ArgumentNullException">When 'itemTypeName' or 'itemIdentifier' or 'key' is null.</exception>
        public ConfigurationItem GetConfigurationsByItemTypeAndIdentifierAndKey(string itemTypeName, string itemIdentifier, string key)
        {
            if (itemTypeName == null)
            {
                throw new ArgumentNullException("itemTypeName");
            }
            if (itemIdentifier == null)
            {
                throw new ArgumentNullException("itemIdentifier");
            }
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            // Passing false means a read never creates an element. An absent key gives null.
            return GetConfigurationItem(itemTypeName, itemIdentifier, key, false);
        }

        /// <summary>
        /// Gets all configuration items matching the requested item type and requested item identifier.
        /// </summary>
        /// <param name="itemTypeName">Type name of object being configured.</param>
        /// <param name="itemIdentifier">Unique identifier of object being configured.</param>
        /// <returns>
        /// The configuration item values or null if no matching configuration value is found.
        /// The object to be configured must use this method to obtain its own configuration
        /// settings.
        /// </returns>
        /// <exception cref="ArgumentNullException">When 'itemTypeName' is null.</exception>
        /// <exception cref="ArgumentNullException">When 'itemIdentifier' is null.</exception>
        public ConfigurationItem[] GetConfigurationsByItemTypeAndIdentifier(
            string itemTypeName,
            string itemIdentifier)
        {
            if (itemTypeName == null)
            {
                throw new ArgumentNullException("itemTypeName");
            }
            if (itemIdentifier == null)
            {
                throw new ArgumentNullException("itemIdentifier");
            }
            return GetConfigurationElements(itemTypeName, itemIdentifier);
        }


        /// <summary>
        /// Saves a values to the given configuration items
        /// </summary>
        /// <param name="configurationItems">
        /// The configuration items with the values and keys to be saved.
        /// </param>
        /// <exception cref="ArgumentNullException">When 'configurationItems' is null.</exception>
        public void SaveConfigurations(ConfigurationItem[] configurationItems)
        {
            if (configurationItems == null)
            {
                throw new ArgumentNullException("configurationItems");
            }
            // Items are applied to the in-memory document one at a time. A null item throws
            // partway through, and the items before it stay in memory but are not written.
            foreach (var configValue in configurationItems)
	        {
                SaveConfigurationItem(configValue);
	        }
            // The file is written once after all items are applied, then reloaded so memory
            // matches disk.
            WriteFile(_file);
            LoadFile(_file);
        }

        /// <summary>
        /// Gets all configuration items in the external configuration file.
        /// </summary>       
        /// <returns>The configuration item values or null if no matching
        /// configuration values have been set.</returns>
        public ConfigurationItem[] GetAllConfigurations()
        {
            // Both filters are null, so every element in the section is returned.
            return GetConfigurationElements(null, null);
        }

        /// <summary>
        /// Gets a connection string from the configuration file.
        /// </summary>
        /// <param name="dataStoreIdentifier">The plant data 
        /// store identifier of the connection string being retrieved.</param>
        /// <returns>The connection string or null if no matching
        /// connection string has been set.</returns>
        public string GetConnectionString(string dataStoreIdentifier)
        {
            var documentRoot = GetDocumentRootElement(false);
            // Returns an empty string when no document is loaded or no element matches.
            var connectionString = string.Empty;
            if (documentRoot != null)
            {
                var connectionStringElement =
                    documentRoot.Elements("ConnectionStrings")
                        .Elements("ConnectionString")
                        .FirstOrDefault(
                            x => (string)x.Attribute("DataStoreIdentifier") == (dataStoreIdentifier ?? string.Empty));
                if (connectionStringElement != null)
                {
                    // A missing Value attribute gives an empty string.
                    connectionString = GetAttributeValueAsString(connectionStringElement.Attribute("Value"));
                }
            }

            return connectionString;
        }

        /// <summary>
        /// Remove a configuration item for a item type/item identifier
        /// </summary>
        public void RemoveConfigurationsByItemTypeAndIdentifier(string itemTypeName, string itemIdentifier)
        {
            if (itemTypeName == null)
            {
                throw new ArgumentNullException("itemTypeName");
            }
            if (itemIdentifier == null)
            {
                throw new ArgumentNullException("itemIdentifier");
            }

            // Passing false means a missing section leaves the document and file untouched.
            var sectionRoot = GetSectionRootElement(CONFIGURATION_SECTION, false);
            if (sectionRoot == null)
            {
                return;
            }
            // A missing attribute reads as an empty string, so passing "" also matches elements
            // that lack that attribute.
            var targetXML =
                sectionRoot.Elements().Where(
                    x => 
                        GetAttributeValueAsString(x.Attribute("ItemType")) == itemTypeName &&
                        GetAttributeValueAsString(x.Attribute("ItemIdentifier")) == itemIdentifier);
            // The Remove extension copies the sequence before removing, so removing the elements
            // while the query enumerates them does not fail.
            targetXML.Remove();
            // The file is saved and reloaded even when nothing matched.
            SaveFile();
        }

        /// <summary>
        /// Remove a configuration item for a given item type
        /// </summary>
        public void RemoveConfigurationsByItemType(string itemTypeName)
        {
            if (itemTypeName == null)
            {
                throw new ArgumentNullException("itemTypeName");
            }

            var sectionRoot = GetSectionRootElement(CONFIGURATION_SECTION, false);
            if (sectionRoot == null)
            {
                return;
            }
            var targetXML =
                sectionRoot.Elements().Where(
                    x =>
                        GetAttributeValueAsString(x.Attribute("ItemType")) == itemTypeName);
            targetXML.Remove();
            SaveFile();

        }

        /// <summary>
        /// Remove a specific key for a given item type and item identifier
        /// </summary>
        public void RemoveConfigurationByItemTypeAndIdentifierAndKey(string itemTypeName, string itemIdentifier, string key)
        {
            if (itemTypeName == null)
            {
                throw new ArgumentNullException("itemTypeName");
            }
            if (itemIdentifier == null)
            {
                throw new ArgumentNullException("itemIdentifier");
            }
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            var configurationItemConfigurationElement = 
                GetConfigurationElement(itemTypeName, itemIdentifier, key, false);

            if (configurationItemConfigurationElement == null)
            {
                return;
            }
            configurationItemConfigurationElement.Remove();
            SaveFile();
        }

        /// <summary>
        /// Save the configuration with updated values.
        /// </summary>
        /// <param name="configValue">The configuration item to be saved.</param>
        private void SaveConfigurationItem(ConfigurationItem configValue)
        {
            if (configValue == null)
            {
                throw new ArgumentNullException("configValue");
            }
            // Passing true creates the root, the section and the element as needed. A loaded
            // document whose root is not AppMod is replaced by an empty one.
            var configItem = GetConfigurationElement(configValue.ItemType, configValue.Identifier, configValue.Key, true);
            if (configItem != null)
            {
                // Setting Value replaces the element's content with a single text node. A null
                // value throws ArgumentNullException.
                configItem.Value = configValue.Value;
            }
        }

        /// <summary>
        /// Compares the item to be matched against a class type and instance identifier.
        /// </summary>
        /// <param name="item">
        /// XML element to be matched.
        /// </param>
        /// <param name="itemType">
        /// Full namespace-qualified class of type of object being configured.
        /// </param>
        /// <param name="itemIdentifier">
        /// Unique identifier of object being configured.
        /// </param>
        /// <returns>
        /// true if each given value is null or matches the item, otherwise false
        /// </returns>
        static bool MatchConfigurationItemByTypeAndIdentifier(XElement item, string itemType, string itemIdentifier)
        {
            // Each null filter is skipped, so it matches every element. A missing attribute
            // compares as an empty string.
            if (itemType != null)
            {
                if (GetAttributeValueAsString(item.Attribute("ItemType")) != itemType)
                {
                    return false;
                }
            }
            if (itemIdentifier != null)
            {
                if (GetAttributeValueAsString(item.Attribute("ItemIdentifier")) != itemIdentifier)
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Gets the configuration items matching the requested item type and item identifier.
        /// </summary>
        /// <param name="itemType">
        /// Full namespace-qualified class of type of object being configured.
        /// </param>
        /// <param name="itemIdentifier">
        /// Unique identifier of object being configured.
        /// </param>        
        /// <returns>
        /// The configuration items or null if no matching
        /// configuration values have been set.
        /// </returns>
        private ConfigurationItem[] GetConfigurationElements(string itemType, string itemIdentifier)
        {
            try
            {
                var sectionRoot = GetSectionRootElement(CONFIGURATION_SECTION, false);

                if (sectionRoot != null)
                {
                    // Every child of the section is read, whatever its element name. Missing
                    // attributes become empty strings.
                    return sectionRoot.Elements()
                            .Where(x => MatchConfigurationItemByTypeAndIdentifier(x, itemType, itemIdentifier))
                            .Select(element => new ConfigurationItem(
                                                GetAttributeValueAsString(element.Attribute("ItemIdentifier")),
                                                GetAttributeValueAsString(element.Attribute("ItemType")),
                                                GetAttributeValueAsString(element.Attribute("Key")),
                                                "",
                                                null,
                                                element.Value))
                            .ToArray();

                }
            }
            catch (System.Exception ex)
            {
                // Any failure here, including one raised inside the query, is rethrown wrapped by
                // the exception assistant.
                throw _exceptionAssistant.Wrap(ex, "The requested configuration element could not be accessed.");
            }
            // Returns null only when there is no section. A section with no matches gives an empty
            // array.
            return null;
        }

        private ConfigurationItem GetConfigurationItem(
            string itemType,
            string itemIdentifier,
            string key,
            bool createIfNotExists)
        {
            var element = GetConfigurationElement(itemType, itemIdentifier, key, createIfNotExists);
            if (element != null)
            {
                return new ConfigurationItem(
                                                GetAttributeValueAsString(element.Attribute("ItemIdentifier")),
                                                GetAttributeValueAsString(element.Attribute("ItemType")),
                                                GetAttributeValueAsString(element.Attribute("Key")),
                                                "",
                                                null,
                                                element.Value);
            }
            return null;

        }

        /// <summary>
        /// Gets the requested configuration element or creates the element if it does not exist.
        /// </summary>
        /// <param name="itemType">
        /// Full namespace-qualified class of type of object being configured.
        /// </param>
        /// <param name="itemIdentifier">
        /// Unique identifier of object being configured.
        /// </param>
        /// <param name="key">
        /// The key for the requested value.
        /// </param>
        /// <param name="createIfNotExists">
        /// Instructs method to create the configuration element when it is missing.
        /// </param>
        /// <returns>
        /// The configuration element, or null if it is not found and was not created.
        /// </returns>
        private XElement GetConfigurationElement(
            string itemType,
            string itemIdentifier,
            string key,
            bool createIfNotExists)
        {
            XElement configurationItem = null;
            try
            {
                var sectionRoot = GetSectionRootElement(CONFIGURATION_SECTION, createIfNotExists);
                if (sectionRoot != null)
                {
                    // All three attributes must match exactly. When duplicates exist, the first
                    // one in document order wins.
                    configurationItem = sectionRoot.Elements()
                            .FirstOrDefault(x => 
                                GetAttributeValueAsString(x.Attribute("ItemType")) == itemType &&
                                GetAttributeValueAsString(x.Attribute("ItemIdentifier")) == itemIdentifier &&
                                 GetAttributeValueAsString(x.Attribute("Key")) == key);

                    if (createIfNotExists && configurationItem == null)
                    {
                        // The new element has no text, so its value reads as "" until a value is
                        // set.
                        configurationItem = new XElement("Configuration",
                            new XAttribute("ItemType", itemType),
                            new XAttribute("ItemIdentifier", itemIdentifier),
                            new XAttribute("Key", key)
                            );
                        // The element is added only to the in-memory document. It reaches disk
                        // when WriteFile or SaveFile runs.
                        sectionRoot.Add(configurationItem);
                    }
                }

            }
            catch (System.Exception ex)
            {
                throw _exceptionAssistant.Wrap(ex, "The requested configuration element could not be accessed.");
            }
            return configurationItem;

        }


        /// <summary>
        /// Writes the loaded file to disk.
        /// </summary>
        public void WriteFile(FileInfo file)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }
            
            // With no document loaded or created, nothing is written and the file keeps its
            // contents.
            if (_document != null)
            {
                var settings = new XmlWriterSettings {Indent = true};
                // FileMode.Create truncates an existing file before the document is written.
                using (var fileStream = file.Open(FileMode.Create, FileAccess.Write))
                {
                    using (var writer = XmlWriter.Create(fileStream, settings))
                    {
                        _document.WriteTo(writer);
                        writer.Flush();
                    }

                }
            }
        }

        /// <summary>
        /// Reads the source configuration file into memory.
        /// </summary>
        public void LoadFile(FileInfo file)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }
            // A missing file leaves the current document as it is, which is null straight after
            // the path setter.
            if (file.Exists)
            {
                using (var reader = new StreamReader(file.OpenRead()))
                {
                    // With DTD processing set to Ignore, a DOCTYPE declaration is skipped instead
                    // of processed, and it does not stop the load.
                    var settings = new XmlReaderSettings {DtdProcessing = DtdProcessing.Ignore};
                    using (var xmlReader = XmlReader.Create(reader, settings))
                    {
                        _document = XDocument.Load(xmlReader);
                    }

                }
            }
        }

        private XElement GetSectionRootElement(string sectionName, bool createIfNotExists)
        {
            var documentRoot = GetDocumentRootElement(createIfNotExists);
            XElement section = null;
            if (documentRoot != null)
            {
                // The name is compared without a namespace, so a namespaced section of the same
                // local name does not match.
                section = documentRoot.Elements().FirstOrDefault(
                    x => x.Name == sectionName);

                if (createIfNotExists && section == null)
                {
                    section = new XElement(sectionName);
                    documentRoot.Add(section);
                }
            }
            return section;

        }

        private XElement GetDocumentRootElement(bool createIfNotExists)
        {
            if (createIfNotExists)
            {
                // On the create path, a document with no root or a different root name is
                // discarded and replaced by an empty AppMod root.
                if (_document == null ||
                    _document.Root == null ||
                    _document.Root.Name != ROOT_ELEMENT)
                {
                    _document = new XDocument(new XElement(ROOT_ELEMENT));
                }
                return _document.Root;
            }
            else
            {
                if (_document != null)
                {
                    // The read path accepts a root of any name.
                    return _document.Root;
                }
            }
            return null;

        }

        private static string GetAttributeValueAsString(XAttribute attr)
        {
            if (attr != null)
            {
                return attr.Value;
            }
            // Returning "" for a missing attribute makes absent and empty attributes compare the
            // same everywhere in this class.
            return string.Empty;
        }

        /// <summary>
        /// Save configuration file with updated configuration values.
        /// </summary>
        private void SaveFile()
        {
            if (_document != null)
            {
                // Saves to ConfigurationFilePath and then reloads from _file. The setter always
                // assigns both together.
                _document.Save(ConfigurationFilePath);
            }
            // The reload runs even when there was no document to save.
            LoadFile(_file);
        }

        private FileInfo _file;
        private XDocument _document;

        private readonly ExceptionAssistant _exceptionAssistant;
        private const string DEFAULT_CONFIG_FILE_NAME = "Configuration.xml";
        private string _configFilePath;

        private const string CONFIGURATION_SECTION = "Configurations";
        private const string ROOT_ELEMENT = "AppMod";
           

    }


}
