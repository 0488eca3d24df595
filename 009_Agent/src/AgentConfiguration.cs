using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Security;
using Newtonsoft.Json;
using ValreNex.Configuration;
using ValreNex.Configuration.IONEnterprise;
using ValreNex.Security.Cryptography;
using SymmetricEncryption = ValreNex.Security.Cryptography.SymmetricEncryption;
using DraveDex.Cloud.Core;

namespace DraveDex.Cloud.Agent.Pme
{
    /// <summary>
    /// Reads and writes the agent's settings through IProductRegistry, always under the "Cloud
    /// Agent" key.
    /// </summary>
    public class AgentConfiguration
    {
        public AgentConfiguration()
            : this(new ProductRegistry())
        { }

        public AgentConfiguration(IProductRegistry registry)
        {
            if (registry == null)
                throw new ArgumentNullException("registry");

            _registry = registry;
        }

        /// <value>Agent name from assembly metadata attribute.</value>
        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "AgentName")]
        public string AgentName
        {
            get
            {
                // GetType() is the runtime type, so a derived class reads the attribute from its
                // own assembly.
                var attribute = GetType().Assembly.GetCustomAttributes(typeof (AssemblyMetadataAttribute), false)
                    .FirstOrDefault(a =>
                    {
                        // This keeps only AssemblyMetadataAttribute instances; anything else is
                        // skipped rather than cast.
                        var atrWithMetadata = a as AssemblyMetadataAttribute;
                        //Guard against a potential NPE caused by other assemblies.
                        return atrWithMetadata != null && atrWithMetadata.Key == "AgentName";
                    });

                if (attribute == null)
                    throw new InvalidOperationException("Assembly does not have AgentName metadata attribute.");

                var name = ((AssemblyMetadataAttribute) attribute).Value;
                if (string.IsNullOrWhiteSpace(name))
                    throw new InvalidOperationException("Assembly metadata attribute does not have valid AgentName value.");

                return name;
            }
        }

        /// <summary>
        /// Gets the value of the agent version
        /// </summary>
        public string AgentVersion => GetType().Assembly.GetName().Version.ToString();

        /// <summary>
        /// Gets the value indicating whether this agent is enabled for cloud services.
        /// </summary>
        public bool IsCloudServicesEnabled => GetRegistryValue("AllowConnection", false);

        /// <summary>
        /// Gets the value indicating whether the customer is allowed to use cloud
        /// services (i.e., customer has agreed to the terms of use).
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public bool IsCustomerRegistrationEnabled
        {
            get
            {
                try
                {
                    // Any failure here, including Convert.ToBoolean on text that is not "true" or
                    // "false", results in false.
                    var dataAccess = new CustomerRegistration.Common.CustomerRegistrationDataAccess();
                    var registration = dataAccess.GetRegistrationInformation();
                    if (!string.IsNullOrEmpty(registration.RegistrationEnabled))
                        return Convert.ToBoolean(registration.RegistrationEnabled);
                }
                catch { }
                return false;
            }
        }

        /// <summary>
        /// Sets a value indicating whether to upload Agent data to the cloud.
        /// </summary>
        /// <value>true if data upload is enabled; otherwise false.</value>
	    public void SetPmeDataUploadEnabled(bool value) => SetRegistryValue("AllowConnection", value, createIfNotPresent: true);

	    /// <summary>
        /// Gets a value indicating whether site is registered.
        /// </summary>
        public bool IsSiteRegistered => GetEncryptedConnectionData() != null;

	    /// <summary>
        /// Gets a value indicating whether verbose logging is enabled.
        /// </summary>
        public bool IsVerboseLogging => GetRegistryValue("VerboseLogging", false);

	    /// <summary>
        /// Sets a value indicating whether to log verbose diagnostic information.
        /// </summary>
        /// <value>true if verbose diagnostic logging is enabled; otherwise false.</value>
	    public void SetVerboseLogging(bool value) => SetRegistryValue("VerboseLogging", value, createIfNotPresent: true);

	    /// <summary>
        /// Gets registration endpoint address.
        /// </summary>
        public string RegistrationAddress => GetRegistryValue("RegistrationEndpoint", string.Empty);

	    /// <summary>
        /// Gets the path to the diagnostic data file.
        /// </summary>
        /// <value>The path to the diagnostic data file.</value>
        public string DiagnosticDataFilePath => GetRegistryValue("DiagnosticFilePath", string.Empty);

	    /// <summary>
        /// Gets the path to the diagnostic file directory.
        /// </summary>
        /// <value>The path to the diagnostic file directory.</value>
        public string DiagnosticDataDirectory
        {
            get
            {
                var dataFile = DiagnosticDataFilePath;
                // For example, "C:\Data\diagnostics.json" gives "C:\Data". With no file path set,
                // the result is empty.
                return String.IsNullOrWhiteSpace(dataFile) ? String.Empty : System.IO.Path.GetDirectoryName(dataFile);
            }
        }

        /// <summary>
        /// Gets the path to the message log directory.
        /// </summary>
        /// <value>The path to the message log directory.</value>
        public string MessageLogDirectory
        {
            get
            {
                var dataFile = DiagnosticDataDirectory;
                // For example, "C:\Data" gives "C:\Data\MessageLogs". The result is empty when no
                // diagnostic file path is set.
                return String.IsNullOrEmpty(dataFile) 
                    ? string.Empty 
                    : System.IO.Path.Combine(dataFile, "MessageLogs");
            }
        }

	    /// <summary>
        /// Sets the path to the diagnostic data file.
        /// </summary>
	    public void SetDiagnosticDataFilePath(string value) => SetRegistryValue("DiagnosticFilePath", value, createIfNotPresent: true);

	    /// <summary>
        /// Gets the path to the extract item file.
        /// </summary>
        /// <value>The path to the extract item file.</value>
        public string ExtractItemFilePath => GetRegistryValue("ExtractFilePath", string.Empty);

	    /// <summary>
        /// Sets the path to the extract item file.
        /// </summary>
	    public void SetExtractItemFilePath(string value) => SetRegistryValue("ExtractFilePath", value, createIfNotPresent: true);


	    /// <summary>
        /// Gets the site identifier.
        /// </summary>
        public PmeSiteIdentifier SiteIdentifier
        {
            get
            {
                // A blank or whitespace-only id reads as no site.
                var id = GetRegistryValue<string>("SiteIdentifier", null);
                return String.IsNullOrWhiteSpace(id) ? null : new PmeSiteIdentifier(id);
            }
        }

        /// <summary>
        /// Sets the site identifier.
        /// </summary>
        /// <param name="value">The site identifier.</param>
        [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
        public void SetSiteIdentifier(PmeSiteIdentifier value)
        {
            // A null value clears both entries by writing empty strings. SiteIdentifier and
            // SiteKey are always written together.
            var id = string.Empty;
            var key = string.Empty;

            if (value != null)
            {
                // An invalid identifier throws before either value is written.
                if (!value.IsValid)
                    throw new ArgumentException("Identifier must be valid.", "value");

                id = value.Value;
                key = value.UniqueKey;
            }

            SetRegistryValue("SiteIdentifier", id, createIfNotPresent: true);
            SetRegistryValue("SiteKey", key, createIfNotPresent: true);
        }

        /// <summary>
        /// Gets the system DSP connection string.
        /// </summary>
        /// <value>The DSP connection string.</value>
        public SecureString Connection
        {
            get
            {
                var bytes = GetEncryptedConnectionData();
                // The same ENCRYPTION_PURPOSE is passed to SetConnection's Encrypt and to this
                // decryption.
                return bytes == null ? null : SymmetricEncryption.CryptoProvider.DecryptAsSecureString(bytes, ENCRYPTION_PURPOSE);
            }
        }

        /// <summary>
        /// SetConnection(null) stores an empty array, so empty is treated the same as missing.
        /// IsSiteRegistered and Connection rely on this.
        /// </summary>
        private byte[] GetEncryptedConnectionData()
        {
            var bytes = GetRegistryValue<byte[]>("DspConnectionString", null);
            
            if (bytes == null)
                return null;

            if (bytes.Length == 0)
                return null;

            return bytes;
        }

        /// <summary>
        /// Sets the system DSP connection string.
        /// </summary>
        /// <value>The DSP connection string.</value>
        public void SetConnection(SecureString value)
        {
            // An empty array, not null, is stored, so the value exists but reads as not
            // registered.
            var bytes = new byte[0];

            if (value != null)
                bytes = SymmetricEncryption.CryptoProvider.Encrypt(value, ENCRYPTION_PURPOSE);

            SetRegistryValue("DspConnectionString", bytes, createIfNotPresent: true);
        }

        /// <summary>
        /// Gets the system DSP connection string.
        /// </summary>
        /// <value>The DSP connection string.</value>
        /// <exception cref="System.InvalidOperationException">The agent is not registered.</exception>
        public string ConnectionString
        {
            get
            {
                var connection = Connection;
                if (connection == null)
                    throw new InvalidOperationException("DSP connection string is null. Is the agent registered?");

                // Throws when the agent is not registered. Otherwise it returns the decrypted
                // value as a plain string.
                return connection.SecureStringToString();
            }
        }

        /// <summary>
        /// Gets the proxy address.
        /// </summary>
        public string ProxyAddress
        {
            get
            {
                var proxyAddress = GetRegistryValue("ProxyAddress", string.Empty);
                
                if (String.IsNullOrWhiteSpace(proxyAddress))
                    return String.Empty;

                // The stored value passes through ProxyAddressParser on read as well as on write.
                return new ProxyAddressParser(proxyAddress).Address;
            }
        }

        /// <summary>
        /// Sets the proxy address.
        /// </summary>
        /// <param name="proxyAddress">The proxy address.</param>
        public void SetProxyAddress(string proxyAddress)
        {
            if (String.IsNullOrWhiteSpace(proxyAddress))
            {
                proxyAddress = String.Empty;
            }
            else
            {
                proxyAddress = new ProxyAddressParser(proxyAddress).Address;
            }

            // Blank input is stored as an empty string, which ProxyAddress reads back as empty.
            SetRegistryValue("ProxyAddress", proxyAddress, createIfNotPresent: true);
        }

        /// <summary>
        /// Unregisters this instance.
        /// </summary>
        public void Unregister()
        {
            // Once all four have run, IsCloudServicesEnabled, IsSiteRegistered and IsLicensed are
            // false, and RegistrationData and SiteIdentifier are null.
            SetPmeDataUploadEnabled(false);
            SetConnection(null);
            SetRegistrationData(null);
            SetSiteIdentifier(null);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is licensed.
        /// </summary>
        /// <value><c>true</c> if this instance is licensed; otherwise, <c>false</c>.</value>
        public bool IsLicensed
        {
            get
            {
                // The default is an empty array; a missing, null or empty value means not
                // licensed.
                var serial = GetRegistryValue<byte[]>("RegistrationData", new byte[0]);
                return serial != null && serial.Length != 0;
            }
        }

        /// <summary>
        /// Gets the registration data.
        /// </summary>
        public IDictionary<string, string> RegistrationData
        {
            get
            {
                var serial = GetRegistryValue<byte[]>("RegistrationData", new byte[0]);
                // An empty array is what SetRegistrationData stores for null or empty data.
                if (serial.Length == 0)
                    return null;

                var uncompresedRegistrationData = serial.Decompress();
                var data = JsonConvert.DeserializeObject<Dictionary<string, string>>(uncompresedRegistrationData);

                // An empty dictionary reads as null, matching the write side, which never stores
                // one. The result is read-only.
                return data.Count <= 0
                    ? null
                    : new System.Collections.ObjectModel.ReadOnlyDictionary<string, string>(data);
            }
        }

        /// <summary>
        /// Sets the registration data.
        /// </summary>
        /// <param name="data">The data.</param>
        public void SetRegistrationData(IDictionary<string, string> data)
        {
            var serial = new byte[0];

            // Null or empty data is stored as an empty array, which the getter reads back as null.
            if (data != null && data.Count > 0)
            {
                var compressText = JsonConvert.SerializeObject(data);
                serial = compressText.Compress();
            }

            SetRegistryValue("RegistrationData", serial, createIfNotPresent: true);
        }

        public void Initialize()
        {
            // Initialize only fills in missing or blank values, so it can run repeatedly without
            // changing settings already made.
            SetBooleanValueIfNotPresent("AllowConnection");
            SetStringValueIfNotPresent("SiteIdentifier", "");
            SetStringValueIfNotPresent("SiteKey", "");
            SetStringValueIfNotPresent("RegistrationEndpoint", "");

            var tagListPath = GetDefaultCloudAgentFilePath(DEFAULT_TAG_LIST_FILE);
            SetStringValueIfNotPresent("ExtractFilePath", tagListPath);
            var diagnosticFilePath = GetDefaultCloudAgentFilePath(DEFAULT_DIAGNOSTIC_FILE);
            SetStringValueIfNotPresent("DiagnosticFilePath", diagnosticFilePath);
            SetByteArrayIfNotPresent("DspConnectionString");
            SetByteArrayIfNotPresent("RegistrationData");
        }

        private void SetBooleanValueIfNotPresent(string name)
        {
            var val = GetRegistryValue(name, false);
            // A false result can mean missing or stored false. Writing false in both cases creates
            // the value without changing an existing setting.
            if (val == false)
            {
                SetRegistryValue(name, false, createIfNotPresent: true);
            }
        }

        private void SetStringValueIfNotPresent(string name, string value = "")
        {
            var val = GetRegistryValue<string>(name, null);
            // Whitespace-only values are replaced by the default as well.
            if (string.IsNullOrWhiteSpace(val))
            {
                SetRegistryValue(name, value, createIfNotPresent: true);
            }
        }

        private void SetByteArrayIfNotPresent(string name)
        {
            var val = GetRegistryValue<byte[]>(name, null);
            // An existing empty array is kept; only a missing value is created.
            if (val == null)
            {
                SetRegistryValue(name, new byte[0], createIfNotPresent: true);
            }
        }

        private string GetUserDirectory(string subPath)
        {
            if (string.IsNullOrWhiteSpace(subPath))
                subPath = string.Empty;

            // With an empty subPath, Path.Combine returns the user directory itself.
            return System.IO.Path.Combine(new ProductDirectories(_registry).User, subPath);
        }

        private string GetDefaultCloudAgentFolderPath() => GetUserDirectory(DEFAULT_CLOUD_AGENT_FOLDER);

        private string GetDefaultCloudAgentFilePath(string fileName) => System.IO.Path.Combine(GetDefaultCloudAgentFolderPath(), fileName);

        private T GetRegistryValue<T>(string valueName, T defaultValue) => _registry.GetRegistryValue("Cloud Agent", valueName, defaultValue);

        private void SetRegistryValue<T>(string valueName, T value, bool createIfNotPresent) => _registry.SetValue("Cloud Agent", valueName, value, createIfNotPresent);

        private readonly IProductRegistry _registry;
        private const string ENCRYPTION_PURPOSE  = "Other";
        private const string DEFAULT_CLOUD_AGENT_FOLDER  = "CloudAgent";
        private const string DEFAULT_TAG_LIST_FILE  = "tags.json";
        private const string DEFAULT_DIAGNOSTIC_FILE  = "diagnostics.json";
    }
}
