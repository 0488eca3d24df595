/*
 * Reports which log-on methods are turned on by reading flags from the Security section of the
 * product registry. Each property builds a new ProductRegistry and reads again on every access, so
 * nothing is cached.
 */
using ValreNex.Configuration;

namespace Framework.Common.Security
{
    public static class UserAuthentication
    {
        public static bool BuiltInAuthenticationIsEnabled
        {
            get
            {
                var productRegistry = new ProductRegistry();
                // The last argument is passed as the default: true here, and false for the three
                // Windows modes below.
                return productRegistry.GetRegistryValue("Security", "BuiltInAuthentication", true);
            }
        }

        public static bool WindowsManualAuthenticationIsEnabled
        {
            get
            {
                var productRegistry = new ProductRegistry();
                return productRegistry.GetRegistryValue("Security", "ManualWindowsAuthentication", false);
            }
        }

        public static bool WindowsOneClickAuthenticationIsEnabled
        {
            get
            {
                var productRegistry = new ProductRegistry();
                return productRegistry.GetRegistryValue("Security", "OneClickWindowsAuthentication", false);
            }
        }

        public static bool WindowsAutomaticAuthenticationIsEnabled
        {
            get
            {
                var productRegistry = new ProductRegistry();
                return productRegistry.GetRegistryValue("Security", "AutomaticWindowsAuthentication", false);
            }
        }

        public static bool WindowsAuthenticationIsEnabled
        {
            get
            {
                // True when any Windows mode is on; || stops at the first true flag, so the later
                // registry values are not read in that case.
                return WindowsManualAuthenticationIsEnabled || 
                    WindowsOneClickAuthenticationIsEnabled || 
                    WindowsAutomaticAuthenticationIsEnabled;
            }
        }
    }
}
