using System;
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace ValreNex.Messaging
{
    /// <summary>
    /// Filter that matches data messages by their operation type.
    /// </summary>
    [Serializable]
    public class DataMessageFilter : IDataMessageFilter, ISerializable, IEquatable<IDataMessageFilter>
    {
        /// <summary>
        /// The default mask holds all three operations, so a new filter accepts any message whose
        /// Operation uses only these flags.
        /// </summary>
        private OperationType m_Updates = OperationType.Insert | OperationType.Update | OperationType.Delete;

        /// <summary>
        /// Create the filter - all types of updates are propagated by default.
        /// </summary>
        public DataMessageFilter()
        { }

        /// <summary>
        /// Determines whether two message filters are equal.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the specified object is equal to the current object; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool Equals(IDataMessageFilter other)
        {
            if (other == null)
            {
                return false;
            }

            // Only a DataMessageFilter or a derived type can compare equal. Another
            // IDataMessageFilter implementation with the same update types still returns false.
            var filter = other as DataMessageFilter;
            if (filter == null)
            {
                return false;
            }

            if (UpdateType != filter.UpdateType)
            {
                return false;
            }

            return true;
        }

        #region Serialization
        /// <summary>
        /// Constructor for use in deserializing.
        /// </summary>
        /// <param name="info"><see cref="SerializationInfo"/> object containing the serialized values.</param>
        /// <param name="context">Information about the serialization context.</param>
        protected DataMessageFilter(SerializationInfo info, StreamingContext context)
        {
            // With no info, the filter keeps its default mask of all three operations.
            if (info == null) return;
            // The key must match the name written in GetObjectData, or existing serialized filters
            // will not load.
            m_Updates = (OperationType)info.GetValue("m_Updates", typeof(OperationType));
        }

        /// <summary>
        /// Get serialization data from this object.
        /// </summary>
        /// <param name="info">Store serialization information here.</param>
        /// <param name="context">Information about the source of the serialization.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null) return;
            info.AddValue("m_Updates", m_Updates);
        }
        #endregion

        /// <summary>
        /// Types of update for matching.
        /// </summary>
        /// <remarks>Insert, Update, and/or Delete.  All three are the default.</remarks>
        public OperationType UpdateType
        {
            get { return m_Updates; }
            set { m_Updates = value; }
        }

        /// <summary>
        /// Match the message to the filter.
        /// </summary>
        /// <param name="message">DataMessage to check for a match</param>
        /// <returns>True if the filter matches the message.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public bool Match(DataMessage message)
        {
            // The debug output is the result flag followed by this flag: "F-" on a match, "fO"
            // when the update type rejects, and "f-" for a null message.
            string matchFlag = "-";

            bool match = message != null;

            if (match) // optimizes, so only match what's needed
            {
                match = MatchUpdateType(message);
                matchFlag = (match ? matchFlag : "O");
            }

            string result = ( match ? "F" : "f" );

            MessageHelper.QueueDebug("{0}{1}", result, matchFlag);

            return match;
        }

        private bool MatchUpdateType(DataMessage message)
        {
            bool result = true;
            // Every bit of the message's Operation must be in the mask. With a mask of
            // Insert|Update, Delete fails and Insert passes. An Operation of zero always passes,
            // because 0 & mask == 0.
            if (message != null && ((message.Operation & m_Updates) != message.Operation))
            {
                result = false;
            }
            return result;
        }
    }
}
