/*
 * Authenticates a user with a SecureString password and returns a string. It also fetches
 * authorization by identity id and lists users.
 */
namespace Framework.Interfaces.Security
{
    using System.Collections.Generic;
    using System.Security;

    public interface ISecurityClient
    {
        string AuthenticateUser(string userName, SecureString password);
        UserAuthorization GetUserAuthorization(string pmeIdentityId);
        IEnumerable<UserIdentity> GetUsers();
    }
}
