// Stand-in for the maker's native licence library (LicenseNative): it keeps the licensed application's
// "running" registration under a licence registry key. These machines have no licence and no licence library, so
// every call refuses: the key cannot be opened (a zero handle), the application cannot be registered as running
// or unregistered, and a key cannot be closed. There is no key, setting or switch that changes this.
using System;

public static class LicenseNative
{
    /// <summary>Opens the licence registry key; refused: always <see cref="IntPtr.Zero"/>.</summary>
    public static IntPtr RegistryKeyOpenSubKey(string subKeyName)
    {
        if (string.IsNullOrWhiteSpace(subKeyName))
            throw new ArgumentException("A registry key name is required.", nameof(subKeyName));
        return IntPtr.Zero;
    }

    /// <summary>Registers the application as running under the opened key; refused: always <c>false</c>.</summary>
    public static bool ApplicationSetRegistry() => false;

    /// <summary>Removes the application's running registration; refused: always <c>false</c>.</summary>
    public static bool ApplicationUnSetRegistry() => false;

    /// <summary>Closes a key opened by <see cref="RegistryKeyOpenSubKey"/>; none ever is: always <c>false</c>.</summary>
    public static bool RegistryKeyCloseKey(IntPtr key) => false;
}
