using System.Collections.Concurrent;
using Framework.Common.Factory;
using Framework.Interfaces.Security;

namespace Framework.Common.Security
{
    /// <summary>
    /// Gets the authorization of a user from the security client that the object factory resolves.
    /// </summary>
    public static class AuthorizationFactory
    {
        /// <summary>
        /// The cache is static for the whole process and entries never expire. An entry is replaced
        /// only when a fresh read returns a non-null authorization.
        /// </summary>
        private static readonly ConcurrentDictionary<string, UserAuthorization> Cache = new ConcurrentDictionary<string, UserAuthorization>();

        /// <param name="pmeIdentityId">The user's identity.</param>
        /// <param name="useCachedAuthorization">Whether an authorization read before for the user may be given again.</param>
        public static UserAuthorization GetAuthorization(string pmeIdentityId, bool useCachedAuthorization)
        {
            UserAuthorization authorization;
            // The identity must not be null: ConcurrentDictionary throws on a null key here and at
            // the store below.
            if (useCachedAuthorization && Cache.TryGetValue(pmeIdentityId, out authorization))
            {
                return authorization;
            }

            authorization = ObjectFactory.Resolve<ISecurityClient>().GetUserAuthorization(pmeIdentityId);
            // A null result is not cached, so the next call asks the security client again.
            if (authorization != null)
            {
                Cache[pmeIdentityId] = authorization;
            }

            return authorization;
        }
    }
}
