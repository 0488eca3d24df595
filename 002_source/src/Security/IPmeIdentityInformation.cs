/*
 * Maps each given PmeIdentity to an array of email addresses. The second overload adds a flag that
 * controls whether groups are split into individual users.
 */
namespace Framework.Interfaces.Security
{
    using System.Collections.Generic;

    public interface IPmeIdentityInformation
    {
        IDictionary<PmeIdentity, string[]> GetEmailAddresses(IEnumerable<PmeIdentity> pmeIdentities);
        IDictionary<PmeIdentity, string[]> GetEmailAddresses(
                IEnumerable<PmeIdentity> pmeIdentities,
                bool splitGroupsIntoIndividualUsers);
    }
}
