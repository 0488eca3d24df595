// Stand-in for the maker's ValreNex.Utilities library. The Windows service manager is not rebuilt:
// Install and Uninstall only say what they would register or remove. Services run here in console mode.
using System.Diagnostics;

namespace ValreNex.Utilities
{
    public static class ServiceRegistrar
    {
        public enum StartupType
        {
            Auto,
            Manual,
            Disabled
        }

        public static bool Install(string serviceName, string displayName, string description, string[] dependencies,
            string userName, StartupType startupType, TraceListener console)
        {
            console.WriteLine(string.Format("Would register service '{0}' ({1}: {2}), start {3}, account {4}, depending on [{5}].",
                serviceName, displayName, description, startupType, userName ?? "LocalSystem",
                string.Join(", ", dependencies ?? new string[0])));
            return true;
        }

        public static bool Uninstall(string serviceName, TraceListener console)
        {
            console.WriteLine(string.Format("Would unregister service '{0}'.", serviceName));
            return true;
        }
    }
}
