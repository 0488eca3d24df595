using System;

namespace Framework.Interfaces.Teams
{
    /// <summary>
    /// Provides an extension method that returns the value of a <see cref="CommonRelationshipType"/> in string format.
    /// </summary>
    public static class CommonRelationshipTypeExtensionMethods
    {
        /// <summary>
        /// Returns the string representation of an enumerated type value.
        /// </summary>
        /// <param name="type">The enumerated value to convert to string</param>
        /// <returns>A string representation of the enumerated value.</returns>
        public static string AsString(this CommonRelationshipType type)
        {
            // The returned text is lower camel case rather than the member name. Changing it
            // changes every value built from it.
            switch (type)
            {
                case CommonRelationshipType.AccessTo:
                    return "accessTo";
                case CommonRelationshipType.ResponsibleFor:
                    return "responsibleFor";
                case CommonRelationshipType.None:
                    return "none";
                default:
                    // Any value outside the listed members, such as an integer cast to the enum,
                    // throws.
                    throw new ArgumentException(@"Unknown CommonRelationshipType", nameof(type));
            }
        }
    }

    /// <summary>
    /// Provides an extension method that returns the value of a <see cref="CommonResourceType"/> in string format.
    /// </summary>
    public static class CommonResourceTypeExtensionMethods
    {
        /// <summary>
        /// Returns the string representation of an enumerated type value.
        /// </summary>
        /// <param name="type">The enumerated value to convert to string</param>
        /// <returns>A string representation of the enumerated value.</returns>
        public static string AsString(this CommonResourceType type)
        {
            // These strings become TeamResource.ResourceType and so part of the triple store
            // namespace. Renaming one means existing namespaces no longer match the type.
            switch (type)
            {
                case CommonResourceType.None:
                    return "none";
                case CommonResourceType.Device:
                    return "device";
                case CommonResourceType.Node:
                    return "node";
                case CommonResourceType.Dashboard:
                    return "dashboard";
                case CommonResourceType.Trend:
                    return "trend";
                case CommonResourceType.Application:
                    return "application";
                case CommonResourceType.Team:
                    return "team";
                case CommonResourceType.Report:
                    return "report";
                case CommonResourceType.Alarm:
                    return "alarm";
                default:
                    // A new enum member must be added here, or every TeamResource constructor
                    // taking that member throws.
                    throw new ArgumentException("Unknown CommonResourceType", nameof(type));
            }
        }
    }
}
