/*
 * Gathers machine and installation facts into a caller-supplied string dictionary. Add reads two
 * product registry values, the host name, domain, OS description and runtime version, then
 * optional VM entries and customer entries from a second registry. Every value goes through
 * AddValue, which swallows any exception from fetching or adding. A failing source, or a key the
 * dictionary already holds, just leaves that entry out without stopping the rest.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.NetworkInformation;
using System.IO;
using ValreNex.Configuration;

namespace DraveDex.Cloud.Agent.Pme
{
    public class InstallationInformation
    {
        public InstallationInformation()
            : this(new ProductRegistry())
        { }

        public InstallationInformation(IProductRegistry registry)
            : this(registry, new PowerAdvisorCustomerRegistry())
        { }

        /// <summary>
        /// Both registries are required; the shorter constructors supply ProductRegistry and
        /// PowerAdvisorCustomerRegistry.
        /// </summary>
        public InstallationInformation(IProductRegistry registry, IProductRegistry productRegistry)
        {
            if (registry == null)
                throw new ArgumentNullException("registry");

            _registry = registry;

            if (productRegistry == null)
                throw new ArgumentNullException("productRegistry");

            _paCustomerRegistry = productRegistry;
        }

        public void Add(IDictionary<string, string> data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            AddRegistryValue(data, "PrimaryMachine");
            AddRegistryValue(data, "SetupType");
            AddValue(data, "HostName", n => Dns.GetHostName());
            AddValue(data, "Domain", n => IPGlobalProperties.GetIPGlobalProperties().DomainName);
            AddValue(data, "OS", n => GetOperatingSystem());
            AddValue(data, "Framework", n => Environment.Version.ToString());

            AddVmProperties(data);

            AddPowerAdvisorProperties(data);
        }

        /// <summary>
        /// A null path is passed straight to the registry. A missing value yields an empty string,
        /// which is still added.
        /// </summary>
        private void AddRegistryValue(IDictionary<string, string> data, string name, string path = null)
        {
            AddValue(data, name, n => _registry.GetRegistryValue(path, n, String.Empty));
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static void AddValue(IDictionary<string, string> data, string name, Func<string, string> getValue)
        {
            AddValue(data, name, getValue, v => true);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static void AddValue(IDictionary<string, string> data, string name, Func<string, string> getValue, Func<string, bool> addValue)
        {
            try
            {
                var value = getValue(name);

                if (!addValue(value))
                    return;

                data.Add(name, value);
            }
            catch (Exception) { }
        }

        private static void AddVmProperties(IDictionary<string, string> data)
        {
            // VM entries are added only when the file at VM_IP_FILE_PATH exists. The VM entry
            // reuses the host name.
            if (!File.Exists(VM_IP_FILE_PATH))
                return;

            AddValue(data, "VM", n => Dns.GetHostName());
            AddValue(data, "VM_IP", ExtractVmAddress);
        }

        /// <summary>
        /// Reads the file's first line and round-trips it through IPAddress.Parse, so a malformed
        /// line throws and VM_IP is omitted. An empty file returns null, which is added as a null
        /// value.
        /// </summary>
        private static string ExtractVmAddress(string input)
        {
            var lines = File.ReadAllLines(VM_IP_FILE_PATH);
            if (lines.Length < 1)
                return null;

            var ipString = lines[0];
            var ipAddress = IPAddress.Parse(ipString);

            return ipAddress.ToString();
        }

        private static string GetOperatingSystem()
        {
            // Yields the OS version string followed by " 64bit" on a 64-bit OS, otherwise "
            // 32bit".
            var bitOS = Environment.Is64BitOperatingSystem ? "64bit" : "32bit";
            return $"{Environment.OSVersion.VersionString} {bitOS}";
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void AddPowerAdvisorProperties(IDictionary<string, string> data)
        {
            if (_paCustomerRegistry == null)
                return;

            // The sentinel default marks a missing value, and the predicate drops it, so absent
            // customer data adds no key.
            AddValue(data, "PowerAdvisorCustomerId", n => _paCustomerRegistry.GetRegistryValue("", "PAL_CustomerID", "*-notfound-*"), v => v != "*-notfound-*");
            AddValue(data, "PowerAdvisorCustomerName", n => _paCustomerRegistry.GetRegistryValue("", "PAL_CustomerName", "*-notfound-*"), v => v != "*-notfound-*");
        }

        private readonly IProductRegistry _registry;
        private readonly IProductRegistry _paCustomerRegistry;
        private const string VM_IP_FILE_PATH = @"C:\_Automation\WorkListClient_IPAddress.txt";
    }
}
