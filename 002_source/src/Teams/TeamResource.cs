using System;
using System.Globalization;

namespace Framework.Interfaces.Teams
{
    /// <summary>
    /// Represents a resource of a team
    /// </summary>
    public class TeamResource
    {
        /// <summary>
        /// The prefix is matched case-insensitively when parsing. The '#' suffix separates the
        /// namespace from the value, e.g. type "device" gives
        /// "uri:application-modules/power/model/device#".
        /// </summary>
        private const string NAMESPACE_PREFIX = "uri:application-modules/power/model/";
        private const Char NAMESPACE_SUFFIX = '#';

        /// <summary>
        /// Gets a team resource for a Global Team
        /// </summary>
        public static readonly Guid GlobalTeamId = new Guid("410ba100-fe0a-42dc-920a-db345317bb44");

        /// <summary>
        /// Gets a team resource for an unassigned team
        /// </summary>
        public static readonly Guid UnassignedTeamId = new Guid("a55162ed-fbda-4737-950c-23d3057a6db3");

        /// <summary>
        /// Gets or sets the type of resource
        /// </summary>
        public string ResourceType { get; set; }

        /// <summary>
        /// Gets or sets the resource id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets the triple store namespace used to represent the resource
        /// </summary>
        public string TripleStoreNamespace
        {
            get
            {
                // Escaping keeps characters such as '#' or spaces from breaking the namespace,
                // e.g. "my type" becomes "my%20type". A null ResourceType throws
                // ArgumentNullException.
                return NAMESPACE_PREFIX + Uri.EscapeDataString(ResourceType) + NAMESPACE_SUFFIX;
            }
        }

        /// <summary>
        /// Gets the triple store value used to represent this resource
        /// </summary>
        public string TripleStoreValue
        {
            get
            {
                // The Id is used unescaped. ToString appends it directly after the '#'.
                return Id;
            }
        }

        /// <summary>
        /// Creates a new instance of the <see cref="TeamResource"/> class.
        /// </summary>
        public TeamResource() : this(CommonResourceType.None, string.Empty)
        {
        }

        /// <summary>
        /// creates a new instance of the <see cref="TeamResource"/> class.
        /// </summary>
        /// <param name="resourceType">The type of resource as a string value</param>
        /// <param name="id">The id of the resource.</param>
        public TeamResource(string resourceType, string id)
        {
            // Neither value is validated, so null or empty types and ids are accepted here.
            ResourceType = resourceType;
            Id = id;
        }

        /// <summary>
        /// creates a new instance of the <see cref="TeamResource"/> class.
        /// </summary>
        /// <param name="type">The type of resource as a <see cref="CommonResourceType"/> value</param>
        /// <param name="id">The id of the resource.</param>
        public TeamResource(CommonResourceType type, string id) : this(type.AsString(), id)
        {
        }

        /// <summary>
        /// creates a new instance of the <see cref="TeamResource"/> class.
        /// </summary>
        /// <param name="type">The type of resource as a <see cref="CommonResourceType"/> value</param>
        /// <param name="id">The id of the resource.</param>
        public TeamResource(CommonResourceType type, short id) : this(type.AsString(), id.ToString(CultureInfo.InvariantCulture))
        {
        }

        /// <summary>
        /// creates a new instance of the <see cref="TeamResource"/> class.
        /// </summary>
        /// <param name="type">The type of resource as a <see cref="CommonResourceType"/> value</param>
        /// <param name="id">The id of the resource.</param>
        public TeamResource(CommonResourceType type, int id) : this(type.AsString(), id.ToString(CultureInfo.InvariantCulture))
        {
        }

        /// <summary>
        /// creates a new instance of the <see cref="TeamResource"/> class.
        /// </summary>
        /// <param name="type">The type of resource as a <see cref="CommonResourceType"/> value</param>
        /// <param name="id">The id of the resource.</param>
        public TeamResource(CommonResourceType type, long id) : this(type.AsString(), id.ToString(CultureInfo.InvariantCulture))
        {
        }

        /// <summary>
        /// creates a new instance of the <see cref="TeamResource"/> class.
        /// </summary>
        /// <param name="type">The type of resource as a <see cref="CommonResourceType"/> value</param>
        /// <param name="id">The id of the resource.</param>
        public TeamResource(CommonResourceType type, Guid id) : this(type.AsString(), id.ToString("D"))
        {
        }

        /// <summary>
        /// Attempts to get the <see cref="short"/> resource id for this team resource.
        /// </summary>
        /// <param name="id">Receives the <see cref="short"/> value if it exists, if it does not exist value will be 0.</param>
        /// <returns>true if successful, otherwise false.</returns>
        public bool TryGetId(out short id)
        {
            // Integer style allows surrounding whitespace and a leading sign. Out-of-range text,
            // e.g. "40000" for short, or a null Id returns false with 0.
            return short.TryParse(Id, NumberStyles.Integer, CultureInfo.InvariantCulture, out id);
        }

        /// <summary>
        /// Attempts to get the <see cref="int"/> resource id for this team resource.
        /// </summary>
        /// <param name="id">Receives the <see cref="int"/> value if it exists, if it does not exist value will be 0.</param>
        /// <returns>true if successful, otherwise false.</returns>
        public bool TryGetId(out int id)
        {
            return int.TryParse(Id, NumberStyles.Integer, CultureInfo.InvariantCulture, out id);
        }

        /// <summary>
        /// Attempts to get the <see cref="long"/> resource id for this team resource.
        /// </summary>
        /// <param name="id">Receives the <see cref="long"/> value if it exists, if it does not exist value will be 0.</param>
        /// <returns>true if successful, otherwise false.</returns>
        public bool TryGetId(out long id)
        {
            return long.TryParse(Id, NumberStyles.Integer, CultureInfo.InvariantCulture, out id);
        }

        /// <summary>
        /// Attempts to get the <see cref="Guid"/> resource id for this team resource.
        /// </summary>
        /// <param name="id">Receives the <see cref="Guid"/> value if it exists, if it does not exist value will be default (new value).</param>
        /// <returns>true if successful, otherwise false.</returns>
        public bool TryGetId(out Guid id)
        {
            // Guid.TryParse accepts several formats, while the Guid constructor stores the
            // hyphenated "D" form. A null Id returns false with Guid.Empty.
            return Guid.TryParse(Id, out id);
        }

        /// <summary>
        /// Parses a triple store namespace and value into a team resource
        /// </summary>
        /// <param name="namespace">The namespace that represents this resource</param>
        /// <param name="value">The value of the resource</param>
        /// <param name="teamResource">Receives the team resource value.</param>
        /// <returns>true if successful.</returns>
        public static bool TryParseTripleStoreResource(string @namespace, string value, out TeamResource teamResource)
        {
            // The out value is cleared first, so every false return leaves it null.
            teamResource = null;

            if (@namespace == null || value == null) return false;

            var type = GetTypeFromNamespace(@namespace);
            // A null type means the namespace lacked the expected prefix or '#' suffix.
            if (type == null) return false;

            // The value is taken as is, so an empty value still yields a resource.
            teamResource = new TeamResource(type, value);
            return true;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Example: type "device" and Id "42" give
            // "uri:application-modules/power/model/device#42".
            return TripleStoreNamespace + TripleStoreValue;
        }

        private static string GetTypeFromNamespace(string @namespace)
        {
            // The prefix check ignores case. The '#' suffix must match exactly.
            if (!@namespace.StartsWith(NAMESPACE_PREFIX, StringComparison.InvariantCultureIgnoreCase) ||
                !@namespace.EndsWith(NAMESPACE_SUFFIX.ToString(CultureInfo.InvariantCulture), StringComparison.InvariantCulture))
            {
                return null;
            }

            // TrimEnd strips every trailing '#', so "device##" yields "device". A namespace that
            // is only the prefix plus '#' yields an empty type, which still counts as success.
            return Uri.UnescapeDataString(@namespace.Substring(NAMESPACE_PREFIX.Length).TrimEnd(NAMESPACE_SUFFIX));
        }
    }
}
