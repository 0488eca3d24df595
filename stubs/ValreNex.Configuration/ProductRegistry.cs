// Stand-in for the maker's ValreNex.Configuration library: the product's settings in the registry,
// HKEY_LOCAL_MACHINE\SOFTWARE\ValreNex\<section> (or SOFTWARE\<Manufacturer>\<Product> for a given product).
// Mono keeps a registry of its own.
using System;
using System.Globalization;
using System.IO;
using System.Security;
using Microsoft.Win32;

namespace ValreNex.Configuration
{
    public class ProductRegistry : IProductRegistry
    {
        public const string ProductKey = @"SOFTWARE\ValreNex";

        /// <summary>The value of the product key naming the product's root directory.</summary>
        public const string InstallDirectoryValue = "InstallDir";

        private readonly string m_RootKey;

        /// <summary>The registry of this product: HKEY_LOCAL_MACHINE\SOFTWARE\ValreNex.</summary>
        public ProductRegistry()
        {
            m_RootKey = ProductKey;
        }

        /// <summary>The registry of the given product: HKEY_LOCAL_MACHINE\SOFTWARE\&lt;Manufacturer&gt;\&lt;Product&gt;.</summary>
        public ProductRegistry(IProductInfo productInfo)
        {
            if (productInfo == null)
            {
                throw new ArgumentNullException("productInfo");
            }
            if (string.IsNullOrWhiteSpace(productInfo.Manufacturer))
            {
                throw new ArgumentException("The product has no manufacturer.", "productInfo");
            }

            m_RootKey = string.IsNullOrWhiteSpace(productInfo.Product)
                ? @"SOFTWARE\" + productInfo.Manufacturer
                : @"SOFTWARE\" + productInfo.Manufacturer + @"\" + productInfo.Product;
        }

        public string GetKeyPath(string subkey)
        {
            return string.IsNullOrEmpty(subkey) ? m_RootKey : m_RootKey + @"\" + subkey.Trim('\\');
        }

        /// <summary>The directory the product key's "InstallDir" value names, else the running program's folder.</summary>
        public string GetRoot()
        {
            string root = GetRegistryValue(null, InstallDirectoryValue, string.Empty);
            return string.IsNullOrWhiteSpace(root) ? AppDomain.CurrentDomain.BaseDirectory : root;
        }

        /// <summary>The value of the key in the section (the product's own key when the section is null), or the default.</summary>
        public T GetRegistryValue<T>(string subkey, string valueName, T defaultValue)
        {
            using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(GetKeyPath(subkey)))
            {
                object value = registryKey == null ? null : registryKey.GetValue(valueName);
                return value == null ? defaultValue : ConvertValue<T>(value);
            }
        }

        public bool SetDWordValue(string subkey, string valueName, int data, bool createIfNotPresent)
        {
            return Write(subkey, createIfNotPresent, key => key.SetValue(valueName, data, RegistryValueKind.DWord));
        }

        /// <summary>
        /// Writes the value: a Boolean, enumeration or 32-bit integer as a DWORD, a 64-bit integer as a QWORD,
        /// bytes as binary, a string array as a multi-string, anything else as its invariant text.
        /// </summary>
        public bool SetValue<T>(string subkey, string valueName, T data, bool createIfNotPresent)
        {
            object value = data;
            if (value == null)
            {
                return false;
            }

            RegistryValueKind kind;
            if (value is bool)
            {
                value = (bool)value ? 1 : 0;
                kind = RegistryValueKind.DWord;
            }
            else if (value is Enum || value is int)
            {
                value = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                kind = RegistryValueKind.DWord;
            }
            else if (value is long)
            {
                kind = RegistryValueKind.QWord;
            }
            else if (value is byte[])
            {
                kind = RegistryValueKind.Binary;
            }
            else if (value is string[])
            {
                kind = RegistryValueKind.MultiString;
            }
            else
            {
                value = Convert.ToString(value, CultureInfo.InvariantCulture);
                kind = RegistryValueKind.String;
            }

            return Write(subkey, createIfNotPresent, key => key.SetValue(valueName, value, kind));
        }

        /// <summary>Deletes the sub key and all it holds; false when there is no such key.</summary>
        public bool DeleteKey(string subkey)
        {
            if (string.IsNullOrWhiteSpace(subkey))
            {
                throw new ArgumentException("Only a sub key of the product may be deleted.", "subkey");
            }

            return Guard(() =>
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(GetKeyPath(subkey)))
                {
                    if (key == null)
                    {
                        return false;
                    }
                }
                Registry.LocalMachine.DeleteSubKeyTree(GetKeyPath(subkey));
                return true;
            });
        }

        /// <summary>Deletes the value; false when there is no such key or value.</summary>
        public bool DeleteValue(string subkey, string value)
        {
            return Guard(() =>
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(GetKeyPath(subkey), true))
                {
                    if (key == null || key.GetValue(value) == null)
                    {
                        return false;
                    }
                    key.DeleteValue(value);
                    return true;
                }
            });
        }

        private bool Write(string subkey, bool createIfNotPresent, Action<RegistryKey> write)
        {
            return Guard(() =>
            {
                string path = GetKeyPath(subkey);
                using (RegistryKey key = createIfNotPresent
                    ? Registry.LocalMachine.CreateSubKey(path)
                    : Registry.LocalMachine.OpenSubKey(path, true))
                {
                    if (key == null)
                    {
                        return false;
                    }
                    write(key);
                    return true;
                }
            });
        }

        /// <summary>Runs a registry change; a change the registry refuses is reported as false.</summary>
        private static bool Guard(Func<bool> change)
        {
            try
            {
                return change();
            }
            catch (SecurityException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }
        }

        private static T ConvertValue<T>(object value)
        {
            if (value is T)
            {
                return (T)value;
            }

            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            string text = value as string;
            if (target == typeof(bool))
            {
                bool flag;
                if (text != null && bool.TryParse(text, out flag))
                {
                    return (T)(object)flag;
                }
                return (T)(object)(Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0);
            }
            if (target.IsEnum)
            {
                return (T)(text != null
                    ? Enum.Parse(target, text, true)
                    : Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture)));
            }
            return (T)Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
