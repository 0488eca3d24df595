// Stand-in for the product's data source driver authentication provider (the IAuthenticationProvider service), answering from the users it is given.
namespace Framework.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Security;
    using Framework.Interfaces.DataSourceDrivers;
    using ValreNex.Security.Cryptography.SymmetricEncryption;

    /// <summary>
    /// Knows data-source users by log-on name and password. Passwords arrive encrypted by the ValreNex CryptoProvider for
    /// the purpose "Serialization" and are decrypted for that purpose to be checked.
    /// </summary>
    public class AuthenticationProviderService : IAuthenticationProvider
    {
        public const string PasswordPurpose = "Serialization";

        private readonly List<Account> _accounts = new List<Account>();

        /// <summary>Adds a user; <paramref name="user"/>.UserName is the user's PME identity.</summary>
        public void AddUser(string logOnName, string password, DataSourceUser user)
        {
            if (user == null) throw new ArgumentNullException(nameof(user));
            _accounts.Add(new Account { LogOnName = logOnName, Password = password, User = user });
        }

        /// <summary>The user's PME identity when the name and password match a user; otherwise null.</summary>
        public string ValidateDataSourceCredentials(string userName, byte[] password)
        {
            var account = _accounts.FirstOrDefault(a => string.Equals(a.LogOnName, userName, StringComparison.OrdinalIgnoreCase));
            if (account == null)
            {
                return null;
            }

            using (SecureString given = CryptoProvider.DecryptAsSecureString(password, PasswordPurpose))
            {
                return ToPlainText(given) == account.Password ? account.User.UserName : null;
            }
        }

        public DataSourceUser GetUser(string pmeIdentityId)
        {
            return _accounts.Select(a => a.User).FirstOrDefault(u => string.Equals(u.UserName, pmeIdentityId, StringComparison.OrdinalIgnoreCase));
        }

        public DataSourceUser[] GetUsers()
        {
            return _accounts.Select(a => a.User).ToArray();
        }

        public bool DataSourceUserExists(string userName)
        {
            throw new NotSupportedException();
        }

        public string GetDataSourceSignature()
        {
            throw new NotSupportedException();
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

        private sealed class Account
        {
            public string LogOnName { get; set; }

            public string Password { get; set; }

            public DataSourceUser User { get; set; }
        }
    }
}
