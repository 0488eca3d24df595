using Microsoft.Win32;
using ValreNex.Configuration;
using ValreNex.Security.Cryptography.SymmetricEncryption;
using System;
using System.Security;
#if CODE_ANALYSIS
using System.Diagnostics.CodeAnalysis;
#endif

namespace DraveDex.Cloud.Agent.Pme
{
    /// <summary>
    /// Wrapper for registry access that provides encrypted access and end point hardening.
    /// </summary>
    public class RegistryConfigurationBase
    {
        /// <summary>
        /// Purpose used for encryption.
        /// </summary>
        /// <remarks>This value is used to differentiate this encryption from other uses of the helper.</remarks>
        private const string ENCRYPTION_PURPOSE = "Other";

        /// <summary>Gets the inner <see cref="ProductRegistry"/> that provides Windows Registery API access. </summary>
        protected IProductRegistry Registry { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistryConfigurationBase" /> class.
        /// </summary>
        /// <param name="registry">Registry interface to wrap.</param>
        public RegistryConfigurationBase(IProductRegistry registry)
        {
            if (registry == null) throw new ArgumentNullException("registry");
            Registry = registry;
        }

        /// <summary>
        /// Gets the encrypted data.
        /// </summary>
        /// <param name="subkey">Registry subkey.</param>
        /// <param name="name">Name of the value to access.</param>
        /// <returns>Encrypted binary data.</returns>
        private byte[] GetEncryptedData(string subkey, string name)
        {
            // get encrypted value from registry
            byte[] encryptedData = Registry.GetRegistryValue<byte[]>(subkey, name, null);
            if (encryptedData == null)
            {
                return null;
            }
            if (encryptedData.Length == 0)
            {
                return null;
            }

            return encryptedData;
        }

        /// <summary>
        /// Gets a decrypted value from the registry
        /// </summary>
        /// <param name="subkey">Registry subkey.</param>
        /// <param name="name">Name of the value to access.</param>
        /// <returns>Secure string with contents of encrypted value.</returns>
        protected SecureString GetEncryptedValue(string subkey, string name)
        {
            var encryptedData = GetEncryptedData(subkey, name);
            if (encryptedData == null)
                return null;            

            return CryptoProvider.DecryptAsSecureString(encryptedData, ENCRYPTION_PURPOSE);
        }

        /// <summary>
        /// Sets an encrypted value in the registry.
        /// </summary>
        /// <param name="subkey">Registry subkey.</param>
        /// <param name="name">Name of the value to access.</param>
        /// <param name="value">The value.</param>
        /// <remarks>
        /// <para>This method will either create or update the value based on whether it already exists. In addition,
        /// if any subkey is missing the method will automatically create it.</para>
        /// <para>Specify <see langword="null"/> to store an empty array in the registry.</para>
        /// </remarks>
        protected void SetEncryptedValue(string subkey, string name, string value)
        {
            if (value == null)
            {
                SetEncryptedValue(subkey, name, null as SecureString);
                return;
            }

            using (var secureValue = new SecureString())
            {
                foreach (var character in value)
                {
                    secureValue.AppendChar(character);
                }

                SetEncryptedValue(subkey, name, secureValue);
            }
        }

        /// <summary>
        /// Sets an encrypted value in the registry.
        /// </summary>
        /// <param name="subkey">Registry subkey.</param>
        /// <param name="name">Name of the value to access.</param>
        /// <param name="value">The value.</param>
        /// <remarks>
        /// <para>This method will either create or update the value based on whether it already exists. In addition,
        /// if any subkey is missing the method will automatically create it.</para>
        /// <para>Specify <see langword="null"/> to store an empty array in the registry.</para>
        /// </remarks>
        protected void SetEncryptedValue(string subkey, string name, SecureString value)
        {
            var encryptedData = new byte[0];
            if (value != null)
                encryptedData = CryptoProvider.Encrypt(value, ENCRYPTION_PURPOSE);

            Registry.SetValue(subkey, name, encryptedData, true);
        }

        /// <summary>
        /// Access the specified registry key.
        /// </summary>
        /// <param name="keyPath">Registry key path.</param>
        /// <param name="action">Functional action to take with the specified registry key.</param>
        #if CODE_ANALYSIS
        [SuppressMessage("Microsoft.Security", "CA2136:TransparencyAnnotationsShouldNotConflict")] // Do not call call this publicly
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        #endif
        protected static void AccessRegistryKey(string keyPath, Action<RegistryKey> action)
        {
            if (action == null) throw new ArgumentNullException("action");

            if (string.IsNullOrWhiteSpace(keyPath))
                throw new ArgumentNullException("keyPath");

            try
            {
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyPath))
                {
                    if (key != null)
                    {
                        action(key);
                    }
                }
                // Catch security issues that cause we cannot read or write the registry
            }
            catch (System.Security.SecurityException) {}
            catch (UnauthorizedAccessException) {}
        }
    }
}
