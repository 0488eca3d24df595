// Stand-in for the maker's ValreNex.Configuration library: the product's settings in the registry
// (HKEY_LOCAL_MACHINE\SOFTWARE\ValreNex\<section>). Mono keeps a registry of its own.
using System;
using System.Globalization;
using Microsoft.Win32;

namespace ValreNex.Configuration
{
    public class ProductRegistry
    {
        public const string ProductKey = @"SOFTWARE\ValreNex";

        /// <summary>The value of the key in the section (the product's own key when the section is null), or the default.</summary>
        public T GetRegistryValue<T>(string section, string key, T defaultValue)
        {
            string path = string.IsNullOrEmpty(section) ? ProductKey : ProductKey + @"\" + section;
            using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(path))
            {
                object value = registryKey == null ? null : registryKey.GetValue(key);
                if (value == null)
                {
                    return defaultValue;
                }
                if (typeof(T) == typeof(bool) && !(value is bool))
                {
                    value = Convert.ToInt32(value, CultureInfo.InvariantCulture) != 0;
                }
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
        }
    }
}
