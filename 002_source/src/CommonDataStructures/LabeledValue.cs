using System.Runtime.Serialization;
using System;

namespace Framework.Interfaces.CommonDataStructures
{
    /// <summary>
    /// Equality and hashing use only Identifier, so two samples with the same Identifier compare
    /// equal even when their time, value or zone differ.
    /// </summary>
    [Serializable, DataContract]
    public struct LabeledValue
    {
        /// <summary>
        /// A unique identifier for this specific item since we need
        /// to use a Collection<T> and these are built on an indexed
        /// structure. No IDictionary<Tkey,Tvalue> here!
        /// </summary>
        [DataMember]
        public string Identifier { get; set; }

        /// <summary>
        /// The local timestamp of the sample.
        /// </summary>
        [DataMember]
        public DateTime TimestampLocal { get; set; }

        /// <summary>
        /// The value (ordinate) of the sample.
        /// </summary>
        [DataMember]
        public double Value { get; set; }

        /// <summary>
        /// The name of the time zone.
        /// </summary>
        [DataMember]
        public string TimeZoneName { get; set; }

        #region Equality
        /// <summary>
        /// Returns a flag indicating whether the SvcLabeledValue is equal to an object.
        /// </summary>
        /// <param name="obj">An object reference.</param>
        /// <returns>
        /// True if the object is a SvcLabeledValue and is equal to this object,
        /// otherwise false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Only a boxed LabeledValue can match. Null or any other type gives false.
            if (!(obj is LabeledValue))
                return false;
            var lv = (LabeledValue)obj;
            return Equals(lv);
        }

        /// <summary>
        /// Returns a flag indicating whether the SvcLabeledValue is equal to another.
        /// </summary>
        /// <param name="item">A measurement instance for comparison.</param>
        /// <returns>True if they are equal, otherwise false.</returns>
        public bool Equals(LabeledValue item)
        {
            // This is an ordinal string comparison. Two default instances, both with a null
            // Identifier, are equal.
            return item.Identifier == Identifier;
        }

        /// <summary>
        /// Returns a hash code for the value.
        /// </summary>
        /// <returns>An integer hash code value.</returns>
        public override int GetHashCode()
        {
            // The hash depends on Identifier alone, matching Equals. A null Identifier hashes to
            // 0.
            return Identifier == null ? 0 : Identifier.GetHashCode();
        }

        /// <summary>
        /// Returns a flag indicating whether two SvcLabeledValue structures are
        /// equal.
        /// </summary>
        /// <param name="item1">A SvcLabeledValue structure.</param>
        /// <param name="item2">Another SvcLabeledValue structure.</param>
        /// <returns>True if item1 equals item2, otherwise false.</returns>
        public static bool operator ==(LabeledValue item1, LabeledValue item2)
        {
            return item1.Equals(item2);
        }

        /// <summary>
        /// Returns a flag indicating whether two SvcLabeledValue structures are
        /// not equal.
        /// </summary>
        /// <param name="item1">A SvcLabeledValue structure.</param>
        /// <param name="item2">Another SvcLabeledValue structure.</param>
        /// <returns>True if item1 does not equal item2, otherwise false.</returns>
        public static bool operator !=(LabeledValue item1, LabeledValue item2)
        {
            // Defined through == so the two operators can never disagree.
            return !(item1 == item2);
        }
        #endregion
    }
}
