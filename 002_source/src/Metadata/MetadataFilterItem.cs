using System;
using System.Runtime.Serialization;

namespace Framework.Interfaces.Metadata
{
    /// <summary>
    /// A filter item that is used with metadata item query methods.
    /// </summary>
    [DataContract(Namespace = "http://services.example/power/services/2012/01/Metadata", Name = "MetadataFilterItem")]
    [Serializable]
    public class MetadataFilterItem
    {
        /// <summary>
        /// Gets the Value.
        /// </summary>
        [DataMember(Name = "Value", Order = 0)]
        public string Value
        {
            get;
            // The data contract serializer still writes this value on deserialization, since it
            // sets DataMember properties whatever their accessibility.
            private set;
        }

        /// <summary>
        /// Gets the Name.
        /// </summary>
        [DataMember(Name = "Name", Order = 0)]
        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MetadataFilterItem"/> class.
        /// </summary>
        /// <param name="name">Name (metadata name)</param>
        /// <param name="value">Value (metadata value identifier)</param>
        public MetadataFilterItem(string name, string value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Checks whether the other name/value pair is the same as this object.
        /// </summary>
        /// <param name="otherName">The other name.</param>
        /// <param name="otherValue">The other value.</param>
        /// <returns>True if it's the same, otherwise False.</returns>
        public bool Equals(string otherName, string otherValue)
        {
            // Uses string ==, so the match is ordinal and case-sensitive, and a null argument
            // matches only a null field. This overload takes two strings, so it neither overrides
            // Object.Equals nor affects GetHashCode.
            return otherName == Name && otherValue == Value;
        }
    }
}
