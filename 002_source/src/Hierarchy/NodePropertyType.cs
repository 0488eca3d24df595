namespace Framework.Interfaces.Hierarchy
{
    using System.Collections.Generic;

    /// <summary>
    /// Node property (attribute) type.
    /// </summary>
    public static class NodePropertyType
    {
        /// <summary>
        /// Boolean property type.
        /// </summary>
        public const string Boolean = "Boolean";

        /// <summary>
        /// Number (including decimals) property type.
        /// </summary>
        public const string Number = "Number";

        /// <summary>
        /// String property type.
        /// </summary>
        public const string String = "String";

        /// <summary>
        /// Long text property type.
        /// </summary>
        public const string LongText = "LongText";

        /// <summary>
        /// Gets a collection of defined types.
        /// </summary>
        public static IEnumerable<string> Types
        {
            get
            {
                // A new list is built on every call, so callers may modify it without affecting
                // others. Order: Boolean, Number, String, LongText.
                return new List<string> { Boolean, Number, String, LongText };
            }
        }
    }
}
