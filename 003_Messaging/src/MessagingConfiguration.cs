/*
 * Reads and writes settings under a registry root in the local machine hive, one subkey per
 * section. Read falls back to appSettings, by key alone, when the registry holds no string value.
 */
using System.Configuration;
using Microsoft.Win32;

namespace ValreNex.Messaging
{
    /// <summary>
    /// The messaging configuration of an installed product: values saved in the registry
    /// (HKEY_LOCAL_MACHINE\SOFTWARE\ValreNex\Messaging\&lt;section&gt;), else the program's appSettings.
    /// </summary>
    public class MessagingConfiguration : IMessagingConfiguration
    {
        private const string RootKey = @"SOFTWARE\ValreNex\Messaging";

        public void Save(string section, string key, string value)
        {
            using (RegistryKey registryKey = Registry.LocalMachine.CreateSubKey(GetPath(section)))
            {
                registryKey.SetValue(key, value ?? string.Empty);
            }
        }

        public string Read(string section, string key)
        {
            using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(GetPath(section)))
            {
                // A missing subkey, a missing value or a non-string value such as a DWORD all give
                // null here, so the appSettings entry is used.
                return registryKey?.GetValue(key) as string ?? ConfigurationManager.AppSettings[key];
            }
        }

        private static string GetPath(string section)
        {
            return string.IsNullOrEmpty(section) ? RootKey : RootKey + @"\" + section;
        }
    }
}
