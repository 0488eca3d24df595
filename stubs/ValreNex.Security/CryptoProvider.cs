// Stand-in for the maker's ValreNex.Security library: symmetric (AES) encryption of secrets, with a key
// derived from the purpose they serve, so that only a holder of the same purpose decrypts them.
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace ValreNex.Security.Cryptography.SymmetricEncryption
{
    public static class CryptoProvider
    {
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("ValreNex.Security.SymmetricEncryption");

        /// <summary>Encrypts the secret; the result is the initialisation vector followed by the cipher text.</summary>
        public static byte[] Encrypt(SecureString secret, string purpose)
        {
            byte[] plain = Encoding.UTF8.GetBytes(ToPlainText(secret));
            try
            {
                using (Aes aes = CreateAes(purpose))
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    byte[] result = new byte[aes.IV.Length + cipher.Length];
                    Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
                    Buffer.BlockCopy(cipher, 0, result, aes.IV.Length, cipher.Length);
                    return result;
                }
            }
            finally
            {
                Array.Clear(plain, 0, plain.Length);
            }
        }

        /// <summary>Decrypts what <see cref="Encrypt"/> made for the same purpose.</summary>
        public static SecureString DecryptAsSecureString(byte[] encrypted, string purpose)
        {
            using (Aes aes = CreateAes(purpose))
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                Buffer.BlockCopy(encrypted, 0, iv, 0, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(encrypted, iv.Length, encrypted.Length - iv.Length);
                    var result = new SecureString();
                    foreach (char c in Encoding.UTF8.GetString(plain))
                    {
                        result.AppendChar(c);
                    }
                    Array.Clear(plain, 0, plain.Length);
                    result.MakeReadOnly();
                    return result;
                }
            }
        }

        private static Aes CreateAes(string purpose)
        {
            Aes aes = Aes.Create();
            using (var derive = new Rfc2898DeriveBytes(purpose ?? string.Empty, Salt, 10000))
            {
                aes.Key = derive.GetBytes(32);
            }
            return aes;
        }

        private static string ToPlainText(SecureString secret)
        {
            IntPtr pointer = Marshal.SecureStringToGlobalAllocUnicode(secret);
            try
            {
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }
    }
}
