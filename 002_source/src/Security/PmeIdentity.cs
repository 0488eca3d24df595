using System;

namespace Framework.Interfaces.Security
{
    /// <summary>
    /// Represents a users <see cref="PmeIdentity"/> which is provided by PME.
    /// </summary>
    /// <remarks>
    /// A <see cref="PmeIdentity"/> is made up of individual components.  A typically identity consists
    /// of an authentication type, authentication provider, name, and id.  However, all of
    /// the below components will be accounted for when creating a new <see cref="PmeIdentity"/> though
    /// some may be left out.
    /// <para>
    /// PmeIdentity String Format:
    /// AuthenticationType:AuthenticationProvider:AuthenticationId:AuthenticationName (AuthenticationName is optional); e.g. UserDatabase:SecurityService:100:admin
    /// </para>
    /// </remarks>
    [Serializable]
    public class PmeIdentity : IComparable
    {
        #region Variables

        /// <summary>
        /// Set only through the property setters, which validate and trim; the parameterless
        /// constructor leaves all four null until a serializer fills them.
        /// </summary>
        private string _authenticationType;
        private string _authenticationProvider;
        private string _id;
        private string _name;

        #endregion

        #region Constants

        /// <summary>
        /// The divider character used when creating a <see cref="PmeIdentity"/> string.
        /// </summary>
        public const char PmeIdentityParameterDividerChar = ':';

        /// <summary>
        /// The authentication type of an internal user.
        /// </summary>
        public const string StandardAuthenticationType = "internal";

        /// <summary>
        /// The authentication type of an internal group.
        /// </summary>
        public const string StandardGroupAuthenticationType = "internalgroup";

        /// <summary>
        /// The authentication provider of internal users and groups.
        /// </summary>
        public const string StandardAuthenticationProvider = "database";

        /// <summary>
        /// The authentication type of a windows user.
        /// </summary>
        public const string WindowsUserAuthenticationType = "windowsuser";

        /// <summary>
        /// The authentication type of a windows group.
        /// </summary>
        public const string WindowsGroupAuthenticationType = "windowsgroup";

        #endregion

        #region Constructors

        /// <summary>
        /// The default constructor is required by the JSON serializer.
        /// </summary>
        public PmeIdentity()
        {
        }

        /// <summary>
        /// Creates a new instacne of the <see cref="PmeIdentity"/> class.
        /// </summary>
        /// <param name="pmeIdentityId">a valid pme identity value in string format.</param>
        /// <exception cref="ArgumentNullException">when the specified identifier is null.</exception>
        /// <exception cref="ArgumentException">when the specified identifier is not a valid pme identifier in string format.</exception>
        public PmeIdentity(string pmeIdentityId)
        {
            // Null gets its own ArgumentNullException; any other unparseable text gives
            // ArgumentException below.
            if (pmeIdentityId == null) throw new ArgumentNullException("pmeIdentityId");

            string authenticationType;
            string authenticationProvider;
            string id;
            string name;

            // Parsed parts still pass through the setters; after parsing they are trimmed,
            // non-blank and colon-free, so the setters accept them, and Name is never null.
            if (ParsePmeIdentityId(pmeIdentityId, out authenticationType, out authenticationProvider, out id, out name))
            {
                AuthenticationType = authenticationType;
                AuthenticationProvider = authenticationProvider;
                Id = id;
                Name = name;
                return;
            }

            // If we get here we could not parse the provided string into a valid Pme Identifier
            throw new ArgumentException($@"The pmeIdentityId ({pmeIdentityId}) could not be parsed.", nameof(pmeIdentityId));
        }

        /// <summary>
        /// Creates a new instance of the <see cref="PmeIdentity"/> class.
        /// </summary>
        /// <param name="authenticationType">the authentication type. (This could be user, group, ou, etc.</param>
        /// <param name="authenticationProvider">the specific authentication provider for the pme identity.  This could be Windows, Database, etc.</param>
        /// <param name="id">the unique id of the pme identity. (e.g. the user id, or the ou id)</param>
        /// <param name="name">the optional name of the associated id.  (e.g. the user name, or the ou name)</param>
        public PmeIdentity(string authenticationType, string authenticationProvider,
            string id, string name)
        {
            // No parsing here: each setter validates its own part and throws ArgumentException on
            // the first bad one, e.g. a blank Id or a null Name.
            AuthenticationType = authenticationType;
            AuthenticationProvider = authenticationProvider;
            Id = id;
            Name = name;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the divider character (:) used when creating a <see cref="PmeIdentity"/> string.
        /// </summary>
        public static readonly string PmeIdentityParameterDivider = PmeIdentityParameterDividerChar.ToString();

        /// <summary>
        /// Describes the authentication type used to authenticate the user.  e.g. Windows, etc.  
        /// </summary>
        public string AuthenticationType
        {
            get { return _authenticationType; }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentException(@"AuthenticationType cannot be empty or whitespace.", nameof(value));
                // The colon check runs on the untrimmed value and only trimmed text is stored; "
                // internal " is stored as "internal". A colon here would split Value into extra
                // parts.
                if (value.Contains(PmeIdentityParameterDivider))
                    throw new ArgumentException(@"AuthenticationType cannot contain a colon.", nameof(value));

                _authenticationType = value.Trim();
            }
        }

        /// <summary>
        /// Describes the provider used to authenticate the user.  e.g. The database using our database 
        /// authentication.  Windows if using Windows authentication, Yahoo if using Open ID with Yahoo.
        /// </summary>
        public string AuthenticationProvider
        {
            get { return _authenticationProvider; }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentException(@"AuthenticationProvider cannot be empty or whitespace.", nameof(value));
                // Same rules as AuthenticationType: non-blank, no colon, stored trimmed.
                if (value.Contains(PmeIdentityParameterDivider))
                    throw new ArgumentException(@"AuthenticationProvider cannot contain a colon.", nameof(value));

                _authenticationProvider = value.Trim();
            }
        }

        /// <summary>
        /// Represents a unique id of the pme identity.
        /// </summary>
        public string Id
        {
            get { return _id; }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentException(@"Id cannot be empty or whitespace.", nameof(value));
                if (value.Contains(PmeIdentityParameterDivider))
                    throw new ArgumentException(@"Id cannot contain a colon.", nameof(value));

                _id = value.Trim();
            }
        }

        /// <summary>
        /// Provides the name of the <see cref="Id"/> provided and should be a user friendly name.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                // Unlike the other parts, Name may be empty or contain colons. An empty Name gives
                // a Value like "internal:database:100:", which parses back with Name equal to the
                // Id, "100". A Name with a colon yields a Value the string constructor rejects,
                // since it allows at most four parts.
                if (value == null)
                    throw new ArgumentException(@"Name cannot null.", nameof(value));

                _name = value.Trim();
            }
        }

        /// <summary>
        /// Returns the entire PmeIdentity string representation.
        /// </summary>
        public string Value
        {
            get
            {
                // Always four parts even when Name is empty, e.g. "internal:database:100:admin".
                return $"{AuthenticationType}{PmeIdentityParameterDivider}{AuthenticationProvider}{PmeIdentityParameterDivider}{Id}{PmeIdentityParameterDivider}{Name}";
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Determines if the specified string is a valid <see cref="PmeIdentity"/> value.
        /// </summary>
        /// <param name="value">the value to parse.</param>
        /// <returns>true if the string is valid, otherwise false.</returns>
        public static bool IsValidString(string value)
        {
            string authenticationType;
            string authenticationProvider;
            string id;
            string name;
            // Valid means three or four colon-separated parts with the first three non-blank; null
            // returns false. Nothing else about the content is checked.
            return ParsePmeIdentityId(value, out authenticationType, out authenticationProvider, out id, out name);
        }

        /// <summary>
        /// Creates an pme identity universal identifier (uuid)
        /// </summary>
        /// <returns>the pme identity value in string format</returns>
        public static string CreatePmeIdentityId(string authenticationType, string authenticationProvider,
            string id, string name)
        {
            // Throws ArgumentException from the setters when a part is invalid rather than
            // returning null.
            var identity = new PmeIdentity(authenticationType, authenticationProvider,
                id, name);

            return identity.Value;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Built from the same three parts Equals compares, with Name left out, so identities
            // differing only by name or letter case hash alike. All three must be set; a
            // default-constructed instance throws NullReferenceException here.
            return (((AuthenticationType.ToUpperInvariant().GetHashCode()*397) ^ 
                     AuthenticationProvider.ToUpperInvariant().GetHashCode())*397 ^ 
                     Id.ToUpperInvariant().GetHashCode());
        }

        /// <summary>
        /// Returns an indication whether the current object has a lesser, greater, or equal to value than
        /// another object.
        /// </summary>
        /// <param name="obj">the object to compare.</param>
        /// <returns>A signed integer that indicates whether the current object has a lesser, greater,
        /// or equal to value than the specified object.</returns>
        public int CompareTo(object obj)
        {
            // Anything that isn't a PmeIdentity, including null, makes this instance sort first
            // (-1).
            var identity = obj as PmeIdentity;
            if (identity == (PmeIdentity) null)
                return -1;
            // Equal identities return 0 even when their Names differ; otherwise the whole Value,
            // Name included, is compared ignoring case.
            return Equals(identity) ? 0 : string.Compare(Value, identity.Value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Determines whether the current operator has a value that is equal to another value.
        /// </summary>
        /// <param name="identity1">a pme identity instace.</param>
        /// <param name="identity2">another pme identity instance.</param>
        /// <returns>true if eqaul, otherwise false.</returns>
        public static bool operator ==(PmeIdentity identity1, PmeIdentity identity2)
        {
            // ReferenceEquals avoids calling this operator again; two nulls are equal, one null is
            // not.
            return ReferenceEquals(identity1, identity2) ||
                   (!ReferenceEquals(identity1, null) && !ReferenceEquals(identity2, null) && identity1.Equals(identity2));
        }

        /// <summary>
        /// Determines whether the current operator has a value that is not equal to another value.
        /// </summary>
        /// <param name="identity1">a pme identity instace.</param>
        /// <param name="identity2">another pme identity instance.</param>
        /// <returns>true if not eqaul, otherwise false.</returns>
        public static bool operator !=(PmeIdentity identity1, PmeIdentity identity2)
        {
            return !(identity1 == identity2);
        }

        /// <summary>
        /// Determines whether the current operator is greater than another value.
        /// </summary>
        /// <param name="identity1">a pme identity instace.</param>
        /// <param name="identity2">another pme identity instance.</param>
        /// <returns>true if greater than, otherwise false.</returns>
        public static bool operator >(PmeIdentity identity1, PmeIdentity identity2)
        {
            // Cannot compare null
            if (identity1 == (PmeIdentity)null || identity2 == (PmeIdentity)null) return false;

            // Check equality
            if (identity1 == identity2) return false;

            // Unlike CompareTo, this is case-sensitive: "a:x:1:n" > "B:x:1:n" because 'a' (97) is
            // above 'B' (66), while CompareTo, which ignores case, puts it first.
            return string.Compare(identity1.Value, identity2.Value, StringComparison.Ordinal) > 0;
        }

        /// <summary>
        /// Determines whether the current operator is less than another value.
        /// </summary>
        /// <param name="identity1">a pme identity instace.</param>
        /// <param name="identity2">another pme identity instance.</param>
        /// <returns>true if less than, otherwise false.</returns>
        public static bool operator <(PmeIdentity identity1, PmeIdentity identity2)
        {
            // Cannot compare null
            if (identity1 == (PmeIdentity)null || identity2 == (PmeIdentity)null) return false;

            // Check equality
            if (identity1 == identity2) return false;

            // Same case-sensitive ordinal rule as operator >, with Name part of the compared
            // Value.
            return string.Compare(identity1.Value, identity2.Value, StringComparison.Ordinal) < 0;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            var result = false;

            // Only handle if the object is a pme identity object, otherwise ignore.
            var identity = obj as PmeIdentity;
            // Null or a non-PmeIdentity gives false; a PmeIdentity goes on to the typed overload.
            if (identity != (PmeIdentity)null)
            {
                result = Equals(identity);
            }

            return result;
        }

        /// <summary>
        /// Determines whether the specified pme identifier value matches the current pme identity.
        /// </summary>
        /// <param name="pmeIdentityId">the identifier value in string format.</param>
        /// <returns>if the value matches, otherwise false.</returns>
        public bool Equals(string pmeIdentityId)
        {
            try
            {
                // ArgumentNullException derives from ArgumentException, so a null string and an
                // unparseable one both give false instead of throwing.
                return Equals(new PmeIdentity(pmeIdentityId));
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Determines whether the specified pme identifier value matches the current pme identity.
        /// </summary>
        /// <param name="pmeIdentity">the pme identifier value in <see cref="PmeIdentity"/> object.</param>
        /// <returns>true if the value matches, otherwise false.</returns>
        public bool Equals(PmeIdentity pmeIdentity)
        {
            // Name is not compared: "internal:database:100:admin" equals
            // "INTERNAL:Database:100:root". The null checks make instances with an unset type or
            // provider compare unequal instead of throwing.
            return pmeIdentity != (PmeIdentity) null &&
                   AuthenticationType != null && pmeIdentity?.AuthenticationType != null &&
                   AuthenticationProvider != null && pmeIdentity?.AuthenticationProvider != null &&
                   pmeIdentity.AuthenticationType.Equals(AuthenticationType, StringComparison.InvariantCultureIgnoreCase) &&
                   pmeIdentity.AuthenticationProvider.Equals(AuthenticationProvider, StringComparison.CurrentCultureIgnoreCase) &&
                   pmeIdentity.Id.Equals(Id, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return Value;
        }

        /// <summary>
        /// Returns a value indicating whether the specified <see cref="PmeIdentity"/> values are equal.
        /// </summary>
        /// <param name="pmeIdentityId1">a pme identity value to compare.</param>
        /// <param name="pmeIdentityId2">a second pme identity value to compare.</param>
        /// <returns>true if they are equal, otherwise false.</returns>
        public static bool AreEqual(string pmeIdentityId1, string pmeIdentityId2)
        {
            try
            {
                // Preference
                if (!IsValidString(pmeIdentityId1) || !IsValidString(pmeIdentityId2))
                {
                    return false;
                }
                var id1 = new PmeIdentity(pmeIdentityId1);
                var id2 = new PmeIdentity(pmeIdentityId2);

                return id1.Equals(id2);
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates a new standard user <see cref="PmeIdentity"/> object.  This is an internal user account
        /// and only internal PME database groups are valid as group assignments.
        /// </summary>
        /// <param name="userId">the id of the user</param>
        /// <returns>a new pme identity object.</returns>
        public static PmeIdentity FromInternalUser(string userId)
        {
            // The name defaults to "user", so the Value ends in ":user" rather than repeating the
            // id.
            return FromInternalUser(userId, "user");
        }

        /// <summary>
        /// Creates a new standard user <see cref="PmeIdentity"/> object.  This is an internal user account
        /// and only internal PME database groups are valid as group assignments.
        /// </summary>
        /// <param name="userId">the id of the user</param>
        /// <param name="userName">the name of the user</param>
        /// <returns>a new pme identity object.</returns>
        public static PmeIdentity FromInternalUser(string userId, string userName)
        {
            return new PmeIdentity(StandardAuthenticationType, 
                StandardAuthenticationProvider,
                userId, userName);
        }

        /// <summary>
        /// Creates a new standard group <see cref="PmeIdentity"/> object.  This is an internal group account
        /// and only internal PME database groups are valid as group assignments.
        /// </summary>
        /// <param name="groupId">the id of the group.</param>
        /// <returns>a new pme identity group object.</returns>
        public static PmeIdentity FromInternalGroup(string groupId)
        {
            // Same pattern as FromInternalUser, with "group" as the default name.
            return FromInternalGroup(groupId, "group");
        }

        /// <summary>
        /// Creates a new standard group <see cref="PmeIdentity"/> object.  This is an internal group account
        /// and only internal PME database groups are valid as group assignments.
        /// </summary>
        /// <param name="groupId">the id of the group</param>
        /// <param name="groupName">the name of the group.</param>
        /// <returns>a new pme identity group object.</returns>
        public static PmeIdentity FromInternalGroup(string groupId, string groupName)
        {
            return new PmeIdentity(StandardGroupAuthenticationType,
                StandardAuthenticationProvider,
                groupId, groupName);
        }

        #endregion

        #region Private Methods

        private static bool ParsePmeIdentityId(string pmeIdentityId, out string authenticationType, 
            out string authenticationProvider, out string id, out string name)
        {
            // All outputs start null, so a false result leaves every one of them null.
            authenticationType = null;
            authenticationProvider = null;
            id = null;
            name = null;

            if (pmeIdentityId == null) return false;

            var result = false;
            // Empty segments count: "a:b:c:" splits into four parts, the last one empty.
            var parameters = pmeIdentityId.Split(PmeIdentityParameterDividerChar);

            // Not the correct number of parameters to separate the value
            if (!(parameters.Length == 3 || parameters.Length == 4)) return false;

            var at = parameters[0].Trim();
            var ap = parameters[1].Trim();
            var cid = parameters[2].Trim();
            // Name falls back to the Id when it is missing or blank; "internal:database:100" gives
            // Name "100".
            var cname = parameters.Length == 3 || string.IsNullOrWhiteSpace(parameters[3]) ? cid : parameters[3].Trim();

            // A blank among the first three parts rejects the whole string, e.g. "internal::100".
            if (!string.IsNullOrWhiteSpace(at) && !string.IsNullOrWhiteSpace(ap) &&
                !string.IsNullOrWhiteSpace(cid))
            {
                result = true;

                authenticationType = at;
                authenticationProvider = ap;
                id = cid;
                name = cname;
            }

            return result;
        }

        #endregion
    }
}
