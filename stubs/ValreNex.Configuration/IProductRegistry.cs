// Stand-in for the maker's ValreNex.Configuration library: typed access to a product's key under
// HKEY_LOCAL_MACHINE\SOFTWARE (Mono keeps a registry of its own).
namespace ValreNex.Configuration
{
    public interface IProductRegistry
    {
        /// <summary>The value under the product's sub key, or the default when the key or value is missing.</summary>
        T GetRegistryValue<T>(string subkey, string valueName, T defaultValue);

        /// <summary>The product's root directory.</summary>
        string GetRoot();

        /// <summary>The path of the sub key relative to HKEY_LOCAL_MACHINE.</summary>
        string GetKeyPath(string subkey);

        bool SetDWordValue(string subkey, string valueName, int data, bool createIfNotPresent);

        bool SetValue<T>(string subkey, string valueName, T data, bool createIfNotPresent);

        bool DeleteKey(string subkey);

        bool DeleteValue(string subkey, string value);
    }

    /// <summary>Who made the product and which product and version it is.</summary>
    public interface IProductInfo
    {
        string Manufacturer { get; }

        string Product { get; }

        string Version { get; }
    }
}
