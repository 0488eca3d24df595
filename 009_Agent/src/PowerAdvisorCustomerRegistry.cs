using System;
using ValreNex.Configuration;

namespace DraveDex.Cloud.Agent.Pme
{
    /// <summary>
    /// adapter for the  ValreNex.Configuration.ProductRegistry object
    /// </summary>
    internal class PowerAdvisorCustomerRegistryProductInfo : IProductInfo
    {
        /// <summary>Supplier of the code</summary>
        public const string ManufacturerKey = "Zallanex Electric";

        /// <summary>Product name</summary>
        public const string ProductKey = "PALExtractor";
        
        /// <summary>Product version</summary>
        public const string VersionKey = "";

        /// <summary>
        /// These three properties return fixed constants, so every instance describes the same
        /// product to the ProductRegistry built by the default constructor.
        /// </summary>
        public string Manufacturer
        {
            get { return ManufacturerKey; }
        }

        public string Product
        {
            get { return ProductKey; }
        }

        public string Version
        {
            get { return VersionKey; }
        }
    }

    /// <summary>
    /// Manage registry settings for the POWER ADVISOR Client ID and Customer Name.
    /// This is shared between the PAL Manager and the PAL Extractor.
    /// </summary>
    public class PowerAdvisorCustomerRegistry : IProductRegistry
    {
        /// <summary>POWER ADVISOR Customer ID</summary>
        public const string CustomerId = "PAL_CustomerID";

        /// <summary>POWER ADVISOR Customer Name</summary>
        public const string CustomerName = "PAL_CustomerName";

        /// <summary>Gets the inner <see cref="ProductRegistry"/> the ProductInfo properties. </summary>
        protected IProductRegistry Registry { get; private set; }

        /// <summary>
        /// Creates an instance of the <see cref="PowerAdvisorCustomerRegistry"/> class.
        /// </summary>
        public PowerAdvisorCustomerRegistry()
            : this(new ProductRegistry(new PowerAdvisorCustomerRegistryProductInfo()))
        {
        }

        /// <summary>
        /// Creates an instance of the <see cref="PowerAdvisorCustomerRegistry"/> class.
        /// </summary>
        /// <param name="registry">Strongly typed Windows Registry access.</param>
        public PowerAdvisorCustomerRegistry(IProductRegistry registry)
        {
            // Both constructors end here, so Registry is never null once construction completes.
            if (registry == null)
            {
                throw new ArgumentNullException("registry");
            }

            // The setter is private and this is its only assignment, so the wrapped registry stays
            // fixed for the object's lifetime.
            Registry = registry;
        }

        #region Implementation of IProductRegistry

        /// <summary>
        /// Gets the Registry value.
        /// </summary>
        /// <typeparam name="T">Type of Registry value.</typeparam>
        /// <param name="subkey">Subkey under 32 or 64 bit LocalMachine Software root.</param>
        /// <param name="valueName">Name of value to read.</param>
        /// <param name="defaultValue">Value to return when the sub key or value name do not exist.</param>
        /// <returns>
        /// Value of the key. If the specified name does not exist, the specified default
        /// value is returned.
        /// </returns>
        public T GetRegistryValue<T>(string subkey, string valueName, T defaultValue)
        {
            // Every member below forwards its arguments unchanged to the wrapped registry.
            // Defaults, missing keys, the 32 or 64 bit view and failures all behave as that
            // registry does.
            return Registry.GetRegistryValue(subkey, valueName, defaultValue);
        }

        /// <summary>
        /// Returns the root directory.
        /// </summary>
        /// <returns>Root directory for the product.</returns>
        public string GetRoot()
        {
            return Registry.GetRoot();
        }

        /// <summary>
        /// Gets the key path.
        /// </summary>
        /// <param name="subkey">Subkey under 32 or 64 bit LocalMachine Software key.</param>
        /// <returns>The root key path relative to LocalMachine root.</returns>
        public string GetKeyPath(string subkey)
        {
            return Registry.GetKeyPath(subkey);
        }

        /// <summary>
        /// Sets the 32-bit integer bit value for the specified subkey.
        /// </summary>
        /// <param name="subkey">Subkey under 32 or 64 bit LocalMachine Software key.</param>
        /// <param name="valueName">Value name to set. If the value does not exist, it is created.</param>
        /// <param name="data">Value data.</param>
        /// <param name="createIfNotPresent">if set to <see langword="true"/> if key will be created if it does not exist.</param>
        /// <returns><see langword="true"/> if the write was successful; otherwise <see langword="false" />.</returns>
        public bool SetDWordValue(string subkey, string valueName, int data, bool createIfNotPresent)
        {
            // The return value comes straight from the wrapped registry; a false result is not
            // turned into an exception here.
            return Registry.SetDWordValue(subkey, valueName, data, createIfNotPresent);
        }

        /// <summary>
        /// Sets the specified value.
        /// </summary>
        /// <typeparam name="T">Type of value to write to registry.</typeparam>
        /// <param name="subkey">Subkey under 32 or 64 bit LocalMachine Software key.</param>
        /// <param name="valueName">Value name to set. If the value does not exist, it is created.</param>
        /// <param name="data">Value data.</param>
        /// <param name="createIfNotPresent">if set to <see langword="true"/> if key will be created if it does not exist.</param>
        /// <returns><see langword="true"/> if the write was successful; otherwise <see langword="false" />.</returns>
        public bool SetValue<T>(string subkey, string valueName, T data, bool createIfNotPresent)
        {
            return Registry.SetValue(subkey, valueName, data, createIfNotPresent);
        }

        /// <summary>
        /// Deletes the specified sub-key.
        /// </summary>
        /// <param name="subkey">Subkey under 32 or 64 bit LocalMachine Software key.</param>
        /// <returns><see langword="true" /> if the key was deleted; otherwise <see langword="false" />.</returns>
        /// <remarks>This method deletes the specified subkey and any other subkeys contained within the specified 
        /// subkey. If the specified subkey cannot be found and throwOnMissingSubkey is false, deleteSubkey does 
        /// nothing.</remarks>
        public bool DeleteKey(string subkey)
        {
            // No check is made on subkey before it is forwarded, so a null or empty value reaches
            // the wrapped registry as it is.
            return Registry.DeleteKey(subkey);
        }

        /// <summary>
        /// Deletes the specified value from the specified subkey.
        /// </summary>
        /// <param name="subkey">Subkey under 32 or 64 bit LocalMachine Software key.</param>
        /// <param name="value">Name of the value to delete.</param>
        /// <returns><see langword="true" /> if the value was deleted; otherwise <see langword="false" />.</returns>
        public bool DeleteValue(string subkey, string value)
        {
            return Registry.DeleteValue(subkey, value);
        }

        #endregion
    }
}
