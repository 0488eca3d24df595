using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Framework.Common.DataAccess;
using Framework.Common.Factory;
using Framework.Interfaces.Security;

namespace Framework.Common.Security
{
    /// <summary>
    /// This class is used for retrieving extra information about a PmeIdentity.
    /// </summary>
    public class PmeIdentityInformation : IPmeIdentityInformation
    {
        /// <summary>
        /// Resolved once per instance when it is constructed.
        /// </summary>
        private readonly IQueryExecutor _executor = ObjectFactory.Resolve<IQueryExecutor>();

        /// <summary>
        /// Returns the email addresses for each of the specified identities.  An identity
        /// that represents a group, such as a Windows Group or Standard Group will have the
        /// email addresses of each of its users.
        /// </summary>
        /// <param name="pmeIdentities">The list of identities to get the email address for.</param>
        /// <returns>A dictionary containing all of the identities and their associated email addresses,
        /// both for single users and groups.</returns>
        public IDictionary<PmeIdentity, String[]> GetEmailAddresses(IEnumerable<PmeIdentity> pmeIdentities)
        {
            if (pmeIdentities == null)
            {
                throw new ArgumentNullException("pmeIdentities");
            }

            // The default splits groups into one entry per member.
            return GetEmailAddresses(pmeIdentities, true);
        }

        /// <summary>
        /// Returns the email addresses for each of the specified identities.  An identity
        /// that represents a group, such as a Windows Group or Standard Group will have the
        /// email addresses of each of its users.
        /// </summary>
        /// <param name="pmeIdentities">The list of identities to get the email address for.</param>
        /// <param name="splitGroupsIntoIndividualUsers">When true, each user in a group will be return in 
        /// separate entries in the returned dictionary.  When false, each entry will be for a single
        /// group and all of the members of that group will exist in an string array mapped to their
        /// associated key.</param>
        /// <returns>A dictionary containing all of the identities and their associated email addresses,
        /// both for single users and groups.</returns>
        public IDictionary<PmeIdentity, String[]> GetEmailAddresses(IEnumerable<PmeIdentity> pmeIdentities, Boolean splitGroupsIntoIndividualUsers)
        {
            if (pmeIdentities == null)
            {
                throw new ArgumentNullException("pmeIdentities");
            }

            // Identities are routed by an exact, case-sensitive match on AuthenticationType;
            // identities of any other type are absent from the result.
            IDictionary<PmeIdentity, String[]> standardUserEmails =
                GetStandardUserEmailAddresses(pmeIdentities.Where(i => i.AuthenticationType == "internal"));

            // Without splitting, each group is keyed to its members' non-blank addresses with
            // duplicates removed. With splitting, the keys are the member identities and the group
            // itself gets no entry.
            IDictionary<PmeIdentity, String[]> standardGroupEmails = splitGroupsIntoIndividualUsers
                ? GetStandardGroupEmailAddresses(pmeIdentities.Where(i => i.AuthenticationType == "internalgroup"))
                : pmeIdentities.Where(i => i.AuthenticationType == "internalgroup").Distinct()
                    .ToDictionary(g => g, g => GetStandardGroupEmailAddresses(new[] {g}).Values
                        .SelectMany(v => v).Where(e => !String.IsNullOrWhiteSpace(e)).Distinct().ToArray());

            IDictionary<PmeIdentity, String[]> windowsUserEmails =
                GetWindowsUsersEmailAddresses(pmeIdentities.Where(i => i.AuthenticationType == "windowsuser"));

            IDictionary<PmeIdentity, String[]> windowsGroupEmails =
                GetWindowsGroupsEmailAddresses(pmeIdentities.Where(i => i.AuthenticationType == "windowsgroup"), splitGroupsIntoIndividualUsers);

            // The same identity can come from several sources, for example a user requested
            // directly who is also a member of a split group. The first occurrence wins, in the
            // order standard users, standard groups, Windows users, Windows groups, and
            // ToDictionary never sees a duplicate key.
            return standardUserEmails
                .Concat(standardGroupEmails)
                .Concat(windowsUserEmails)
                .Concat(windowsGroupEmails)
                .GroupBy(e => e.Key)
                .Select(e => e.First())
                .ToDictionary(e => e.Key, e => e.Value);
        }

        /// <summary>
        /// Returns the email addresses for the users which use the standard authentication mechanism.
        /// </summary>
        /// <param name="standardUsers">The standard users to get email addresses for.</param>
        /// <returns>A list of PmeIdentities and their associated email addresses.</returns>
        private IDictionary<PmeIdentity, String[]> GetStandardUserEmailAddresses(IEnumerable<PmeIdentity> standardUsers)
        {
            // The sequence stays lazy and is enumerated again for every reader row below.
            standardUsers = standardUsers.Distinct();
            Dictionary<PmeIdentity, String[]> emailAddresses = new Dictionary<PmeIdentity, String[]>();
            
            Query query = new Query
            {
                StorageIdentifier = "ION_Network",
                CommandText = "Users_GetUsersAll"
            };

            using (IDataReader reader = _executor.GetDataReader(query))
            {
                Int32 userIdIndex = reader.GetOrdinal("UserID");
                Int32 emailBusinessIndex = reader.GetOrdinal("EmailBusiness");
                Int32 emailMobileIndex = reader.GetOrdinal("EmailMobile");

                while (reader.Read())
                {
                    String userId = reader.GetString(userIdIndex);
                    // Ids are matched case-sensitively.
                    PmeIdentity identity = standardUsers.FirstOrDefault(i => i.Id.Equals(userId));

                    // Rows for users who were not requested are skipped; a requested user without
                    // a row is absent from the result.
                    if (identity == null)
                    {
                        continue;
                    }

                    String emailBusiness = reader.IsDBNull(emailBusinessIndex) ? null : reader.GetString(emailBusinessIndex).Trim();
                    String emailMobile = reader.IsDBNull(emailMobileIndex) ? null : reader.GetString(emailMobileIndex).Trim();

                    List<String> allEmailAddresses = new List<String>();

                    if (!String.IsNullOrWhiteSpace(emailBusiness))
                    {
                        // Each column may hold several ';'-separated addresses. Business addresses
                        // come before mobile ones, and the split parts are neither trimmed nor
                        // deduplicated.
                        allEmailAddresses.AddRange(emailBusiness.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries));
                    }

                    if (!String.IsNullOrWhiteSpace(emailMobile))
                    {
                        allEmailAddresses.AddRange(emailMobile.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries));
                    }

                    // Add throws if the same UserID appears in two rows for a requested user.
                    emailAddresses.Add(identity, allEmailAddresses.ToArray());
                }
            }

            return emailAddresses;
        }

        /// <summary>
        /// Returns the email addresses for the users which use the windows authentication mechanism.
        /// </summary>
        /// <param name="windowsUsers">The windows users to get email addresses for.</param>
        /// <returns>A list of PmeIdentities and their associated email addresses.</returns>
        private static IDictionary<PmeIdentity, String[]> GetWindowsUsersEmailAddresses(IEnumerable<PmeIdentity> windowsUsers)
        {
            windowsUsers = windowsUsers.Distinct();
            Dictionary<PmeIdentity, String[]> emailAddresses = new Dictionary<PmeIdentity, String[]>();

            using (WindowsAuthentication windowsAuthentication = new WindowsAuthentication())
            {
                foreach (PmeIdentity identity in windowsUsers)
                {
                    String email = windowsAuthentication.GetUserEmailAddress(identity);
                    // A blank address becomes an empty array, so the user still gets an entry.
                    String[] emailArray = String.IsNullOrWhiteSpace(email) ? new String[0] : new[] {email};
                    emailAddresses.Add(identity, emailArray);
                }

                return emailAddresses;
            }
        }

        /// <summary>
        /// Returns the email addresses for every member of the specified windows groups.
        /// </summary>
        /// <param name="windowsGroups">The windows group names to get email addresses for:</param>
        /// <param name="splitGroupsIntoIndividualUsers">If true, each grouping of email addresses
        /// will be split up into separate PmeIdentities.</param>
        /// <returns>A list of PmeIdentities and their associated email addresses.</returns>
        private static IDictionary<PmeIdentity, String[]> GetWindowsGroupsEmailAddresses(IEnumerable<PmeIdentity> windowsGroups, Boolean splitGroupsIntoIndividualUsers)
        {
            // Both dictionaries are built on every call, and the flag only selects which one is
            // returned.
            windowsGroups = windowsGroups.Distinct();
            Dictionary<PmeIdentity, String[]> groupEmailAddresses = new Dictionary<PmeIdentity, String[]>();
            Dictionary<PmeIdentity, String[]> individualUserEmailAddresses = new Dictionary<PmeIdentity, String[]>();

            using (WindowsAuthentication windowsAuthentication = new WindowsAuthentication())
            {
                foreach (PmeIdentity identity in windowsGroups)
                {
                    List<String> emails = new List<String>();
                    var users = windowsAuthentication.GetGroupUserList(identity);

                    foreach (UserIdentity user in users)
                    {
                        String email = windowsAuthentication.GetUserEmailAddress(user.PmeIdentity);

                        // The first group that lists a member fixes that member's entry. The array
                        // holds a single null when the member has no address.
                        if (!individualUserEmailAddresses.ContainsKey(user.PmeIdentity))
                        {
                            individualUserEmailAddresses.Add(user.PmeIdentity, new[] {email});
                        }

                        // The per-group list skips blank and repeated addresses.
                        if (!String.IsNullOrWhiteSpace(email) && !emails.Contains(email))
                        {
                            emails.Add(email);
                        }
                    }

                    groupEmailAddresses.Add(identity, emails.ToArray());
                }

                return splitGroupsIntoIndividualUsers ? individualUserEmailAddresses : groupEmailAddresses;
            }
        }

        /// <summary>
        /// Returns the email addresses for every member of the specified standard groups.
        /// </summary>
        /// <param name="standardGroups">The standard group names to get email addresses for:</param>
        /// <returns>A list of PmeIdentities and their associated email addresses.</returns>
        private IDictionary<PmeIdentity, String[]> GetStandardGroupEmailAddresses(IEnumerable<PmeIdentity> standardGroups)
        {
            // Empty input returns an empty dictionary without querying the database.
            if (standardGroups == null || !standardGroups.Any())
            {
                return new Dictionary<PmeIdentity, String[]>(0);
            }

            HashSet<PmeIdentity> pmeIdentities = new HashSet<PmeIdentity>();
            // new Guid throws FormatException when a group Id is not a GUID.
            List<Guid> standardGroupsGuids = standardGroups.Where(t => t.AuthenticationType == "internalgroup").Select(t => new Guid(t.Id)).ToList();

            Query query = new Query
                          {
                              StorageIdentifier = "Metadata",
                              CommandText = "Security.GetAllTeamsAndMembers"
                          };

            using (IDataReader reader = _executor.GetDataReader(query))
            {
                Int32 teamIdIndex = reader.GetOrdinal("TeamId");
                Int32 trusteeIdIndex = reader.GetOrdinal("TrusteeId");

                // Every team and member row is read, and only the requested teams are kept.
                while (reader.Read())
                {
                    Guid teamId = reader.GetGuid(teamIdIndex);

                    if (!standardGroupsGuids.Contains(teamId))
                    {
                        continue;
                    }

                    String memberIdentityValue = reader.IsDBNull(trusteeIdIndex) ? null : reader.GetString(trusteeIdIndex);

                    // Null or malformed trustee strings are skipped here, because the PmeIdentity
                    // constructor would reject them.
                    if (memberIdentityValue == null || !PmeIdentity.IsValidString(memberIdentityValue))
                    {
                        continue;
                    }

                    PmeIdentity pmeIdentity = new PmeIdentity(memberIdentityValue);

                    if (!pmeIdentities.Contains(pmeIdentity))
                    {
                        pmeIdentities.Add(pmeIdentity);
                    }
                }
            }

            // Members go back through the public entry point with splitting on, so member groups
            // are expanded into their users and the keys are member identities.
            return pmeIdentities.Any() ? GetEmailAddresses(pmeIdentities) : new Dictionary<PmeIdentity, String[]>(0);
        }
    }
}
