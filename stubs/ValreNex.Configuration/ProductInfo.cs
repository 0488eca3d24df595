// Stand-in for the maker's ValreNex.Configuration library: the installed product's name and version, as the
// values "ProductName" and "Version" of HKEY_LOCAL_MACHINE\SOFTWARE\ValreNex record them (empty when not set).
namespace ValreNex.Configuration
{
    public class ProductInfo : IProductInfo
    {
        public const string ManufacturerName = "ValreNex";
        public const string ProductNameValue = "ProductName";
        public const string VersionValue = "Version";

        public ProductInfo()
        {
            var registry = new ProductRegistry();
            Product = registry.GetRegistryValue(null, ProductNameValue, string.Empty);
            Version = registry.GetRegistryValue(null, VersionValue, string.Empty);
        }

        public string Manufacturer => ManufacturerName;

        public string Product { get; }

        public string Version { get; }
    }

    /// <summary>The product's folders, under the root directory its registry names.</summary>
    public class ProductDirectories
    {
        private readonly IProductRegistry m_Registry;

        public ProductDirectories(IProductRegistry registry)
        {
            if (registry == null)
            {
                throw new System.ArgumentNullException("registry");
            }
            m_Registry = registry;
        }

        /// <summary>The folder of the user's files: "user" under the product's root directory.</summary>
        public string User => System.IO.Path.Combine(m_Registry.GetRoot(), "user");
    }
}
