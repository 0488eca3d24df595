using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security;

namespace DraveDex.Cloud.Core
{
    /// <summary>
    /// Provides a tracker for secure strings.
    /// </summary>
    /// <remarks>
    /// Use <see cref="Access"/> to access the underlying data preventing empty untracked point where the data can 
    /// exists. Use statement enclosure to ensure timely deallocation of memory.
    /// </remarks>
    /// <seealso cref="IDisposable"/>
    public sealed class SecureStringHolder : IDisposable
    {
        /// <summary>
        /// Tracks the underlying secure string.
        /// </summary>
        private readonly SecureString _secret;

        /// <summary>
        /// Creates a new instance of the <see cref="SecureString"/> class using the specified <paramref name="clearText"/>.
        /// </summary>
        /// <param name="clearText">
        /// Data to encapsulate in a secure string.
        /// </param>
        public SecureStringHolder(string clearText)
        {
            // A null clearText throws ArgumentNullException from Convert.
            _secret = Convert(clearText);
        }

        /// <summary>
        /// Wraps the specified secure string instance.
        /// </summary>
        /// <param name="secret">
        /// Instance to wrap.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="secret"/> is <c>null</c>.
        /// </exception>
        public SecureStringHolder(SecureString secret)
        {
            if (secret == null) throw new ArgumentNullException(nameof(secret));

            // Wrapped, not copied. Disposing this holder disposes the caller's SecureString too.
            _secret = secret;
        }

        /// <summary>
        /// Copy constructor for a new secure string instance using the specified <paramref name="other"/>.
        /// </summary>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="other"/> parameter is <c>null</c>.
        /// </exception>
        public SecureStringHolder(SecureStringHolder other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));

            // Copy gives an independent instance, so each holder disposes its own. Copying from a
            // disposed holder throws.
            _secret = other._secret.Copy();
        }

        /// <summary>
        /// Provides a safe access to underlying plain text data for bursts of time. 
        /// </summary>
        /// <param name="action">
        /// Action handler to receive plain text  data.
        /// </param>
        public void Access(Action<string> action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            
            var secret = IntPtr.Zero;

            try
            {
                secret = Marshal.SecureStringToGlobalAllocUnicode(_secret);

                // clear text data only lasts this long
                action(Marshal.PtrToStringUni(secret));
            }
            finally
            {
                // Runs even when the action throws, so the unmanaged plain text is zeroed and
                // freed on every path.
                Marshal.ZeroFreeGlobalAllocUnicode(secret);
            }
        }

        /// <summary>
        /// Clears and releases the underlying memory allocation for the data.
        /// </summary>
        public void Dispose()
        {
            // After this, Access throws because the SecureString can no longer be marshalled.
            _secret.Dispose();
        }

        /// <summary>
        /// Converts the a string into a <see cref="SecureString"/>.
        /// </summary>
        /// <param name="clearText">
        /// Data to encapsulate in a secure string.
        /// </param>
        /// <returns>
        /// A new instance of the <see cref="SecureString"/>.
        /// </returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public static SecureString Convert(string clearText)
        {
            if (clearText == null) throw new ArgumentNullException(nameof(clearText));
            
            var secret = new SecureString();

            foreach (char c in clearText)
            {
                // The source string itself is left in memory unchanged. Only the SecureString
                // holds a protected copy.
                secret.AppendChar(c);
            }

            return secret;
        }
    }
}
