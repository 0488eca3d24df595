using System;
using System.Runtime.Serialization;
using Framework.Interfaces.Time;

namespace Framework.Interfaces.NodeStore
{
    /// <summary>
    /// A property (or relation) of a node. 
    /// </summary>
    [DataContract(Namespace = "http://services.example/power/services/2012/01/NodeStore", Name = "NodeProperty")]
    public class NodeProperty : IEquatable<NodeProperty>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NodeProperty"/> class.
        /// </summary>
        public NodeProperty()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NodeProperty"/> class.
        /// </summary>
        /// <param name="original">The original NodeProperty.</param>
        public NodeProperty(NodeProperty original)
        {
            if (original == null) throw new ArgumentNullException("original");
            this.Id = original.Id;
            this.PropertyType = original.PropertyType;
            this.Value = original.Value;
            this.DisplayName = original.DisplayName;
            // A null interval stays null. Otherwise it is copied through the TimeInterval copy
            // constructor, so the copy does not share the interval reference with the source. The
            // other members are strings and a PropertyType value.
            if (original.EffectiveInterval != null)
            {
                this.EffectiveInterval = new TimeInterval(original.EffectiveInterval);
            }
        }

        /// <summary>
        /// Gets or sets the unique identifier for this object.
        /// </summary>
        [DataMember(Name = "Id", Order = 0)]
        public string Id { get; set; }

        /// <summary>
        /// Gets whether the value is a Literal, Reference or Incoming value.
        /// </summary>
        [DataMember(Name = "PropertyType", Order = 0)]
        public PropertyType PropertyType { get; set; }
 
        /// <summary>
        /// Gets or sets the value (may be a string or a <see cref="Node"/> identifier).
        /// </summary>
        [DataMember(Name = "Value", Order = 0)]
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        [DataMember(Name = "DisplayName", Order = 0)]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the property's effective interval.
        /// </summary>
        [DataMember(Name = "EffectiveInterval", Order = 0)]
        public TimeInterval EffectiveInterval { get; set; }

        /// <summary>
        /// Returns the identifier, or a placeholder when the property is unidentified.
        /// </summary>
        /// <returns>A String that represents this instance.</returns>
        public override string ToString()
        {
            // Used by string formatting in place of a null Id, so output never shows an empty
            // identifier.
            return Id ?? "<unidentified>";
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>true if the current object is equal to the other parameter; otherwise-false.</returns>
        public bool Equals(NodeProperty other)
        {
            var result = false;
            if (other != null)
            {
                // Equality uses only Id, PropertyType and Value; DisplayName and EffectiveInterval
                // are ignored. The string comparison is ordinal and case-sensitive, unlike
                // NodeSchema.IsSameIdentifier, so Ids differing only in case are not equal here.
                result = ReferenceEquals(this, other) || (Id == other.Id && PropertyType == other.PropertyType && Value == other.Value);
            }
            return result;
        }

        /// <summary>
        /// Equality comparison operator.
        /// </summary>
        /// <param name="left">Left operand.</param>
        /// <param name="right">Right operand.</param>
        /// <returns>True if the identifier are equal.</returns>
        public static bool operator ==(NodeProperty left, NodeProperty right)
        {
            var result = false;
            // ReferenceEquals is used instead of == so the null test does not call this operator
            // again and recurse without end.
            if (!ReferenceEquals(left, null))
            {
                // The left node is pointing to something, so we call equals and let the inner left handle the null right check.
                result = left.Equals(right);
            }
            else
            {
                // The left operand is null here, so the result is true only when both operands are
                // null.
                if (!ReferenceEquals(right, null))
                {
                    // The left side is pointing to null so let's use the right equals method which will also perform the null reference test on left.
                    result = right.Equals(left);
                }
                else
                {
                    // Both sides are null.
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Inequality comparison operator.
        /// </summary>
        /// <param name="left">Left operand.</param>
        /// <param name="right">Right operand.</param>
        /// <returns>True if the identifiers are different.</returns>
        public static bool operator !=(NodeProperty left, NodeProperty right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Serves as a hash function for this type.
        /// </summary>
        /// <returns>A hash code for the current instance.</returns>
        public override int GetHashCode()
        {
            // Hashes the same three fields that Equals compares, so equal properties hash alike.
            // The properties are mutable, so changing Id, PropertyType or Value after adding an
            // instance to a hashed collection makes it unreachable there.
            return (55
                ^ ((this.Id == null) ? 0 : this.Id.GetHashCode())
                ^ this.PropertyType.GetHashCode()
                ^ ((this.Value == null) ? 0 : this.Value.GetHashCode()));
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The Object to compare with the current Object.</param>
        /// <returns><c>true</c> if the specified Object is equal to the current Object; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            // 'as' yields null for other types, so they compare unequal. Unlike NodeDevice, an
            // instance of a derived type can still equal a NodeProperty.
            var other = obj as NodeProperty;
            return this.Equals(other);
        }
    }
}
