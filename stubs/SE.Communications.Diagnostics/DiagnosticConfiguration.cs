// Stand-in for the maker's SE.Communications.Diagnostics library: where a diagnostic server listens. Always the
// loopback address 127.0.0.1; the port is the registry value HKEY_LOCAL_MACHINE\SOFTWARE\ValreNex\<PortRegistryKey>
// (a DWORD or a decimal string; Mono keeps a registry of its own), or DefaultPort when that value is absent or invalid.
using System;
using System.Globalization;
using System.Net;
using Microsoft.Win32;

namespace SE.Communications.Diagnostics
{
    public abstract class DiagnosticConfiguration
    {
        /// <summary>The product's registry key (under HKEY_LOCAL_MACHINE) that holds the diagnostic port values.</summary>
        protected virtual string RegistryKeyPath => @"SOFTWARE\ValreNex";

        /// <summary>Name of the registry value that holds the port.</summary>
        protected abstract string PortRegistryKey { get; }

        /// <summary>Port used when the registry gives none.</summary>
        protected abstract ushort DefaultPort { get; }

        internal IPAddress Address => IPAddress.Loopback;

        internal int ConnectTimeoutMilliseconds => 5000;

        internal int ReadTimeoutMilliseconds => 30000;

        internal ushort Port
        {
            get
            {
                object value = null;
                try
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryKeyPath))
                    {
                        value = key?.GetValue(PortRegistryKey);
                    }
                }
                catch (System.Security.SecurityException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }

                ushort port;
                if (value is int number && number > 0 && number <= ushort.MaxValue)
                {
                    return (ushort)number;
                }
                if (value is string text && ushort.TryParse(text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out port) && port > 0)
                {
                    return port;
                }
                return DefaultPort;
            }
        }

        internal string Endpoint => string.Format(CultureInfo.InvariantCulture, "{0}:{1}", Address, Port);
    }
}
