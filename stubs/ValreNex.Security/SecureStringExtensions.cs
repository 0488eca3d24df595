// Stand-in for the maker's ValreNex.Security library: reading a secret held in a SecureString back as plain text.
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace ValreNex.Security.Cryptography
{
    public static class SecureStringExtensions
    {
        /// <summary>The characters of the secure string as a plain string (null for a null secure string).</summary>
        public static string SecureStringToString(this SecureString value)
        {
            if (value == null)
            {
                return null;
            }

            IntPtr pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                return Marshal.PtrToStringUni(pointer, value.Length);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }
    }
}
