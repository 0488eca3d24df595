namespace Framework.Common.Calculation.Validation
{
    /// <summary>
    /// This data validation identity structure derives from the base class to additionally provide LD/Topic information, if needed.
    /// </summary>
    public class LogicalDeviceDataValidationResultIdentifier : DataValidationResultIdentifier
    {
        /// <summary>
        /// Gets or sets the logical device ID of the device with the integrity issue.
        /// </summary>
        public long LogicalDeviceId { get; private set; }

        /// <summary>
        /// Gets or sets the IonTopicId of the Topic the issue is coming from.
        /// </summary>
        public long TopicId { get; private set; }

        /// <summary>
        /// The identity is device and topic only; the column is ignored. Device 12, topic 7 gives
        /// "12 - 7", so two columns reporting that pair share one identifier.
        /// </summary>
        public override string UniqueDisplayIdentifier
        {
            get { return string.Format( "{0} - {1}", LogicalDeviceId, TopicId ); }
        }

        /// <summary>
        /// This constructor takes an associated request column as well as the logical device and topic id of the item with any potential integrity issues.
        /// </summary>
        /// <param name="associatedRequestColumn">The associated RequestColumn with this data integrity issue.</param>
        /// <param name="logicalDeviceId">The logical device ID associated with this data integrity issue.</param>
        /// <param name="topicId">The Ion topic ID associated with this data integrity issue.</param>
        public LogicalDeviceDataValidationResultIdentifier( RequestColumn associatedRequestColumn, long logicalDeviceId, long topicId )
            : base( associatedRequestColumn )
        {
            // Fixed after construction. AssociatedRequestColumn can still be reassigned without
            // affecting equality.
            LogicalDeviceId = logicalDeviceId;
            TopicId = topicId;
        }

        /// <summary>
        /// Overridden to check whether the two data types are the same.
        /// </summary>
        public override bool Equals( object obj )
        {
            // Check ref equality. If this is null or different type, cannot be equal.
            if ( obj == null || GetType() != obj.GetType() )
            {
                // A base identifier whose display name happens to read "12 - 7" is still unequal,
                // because the runtime types differ.
                return false;
            }
            var validationIdentifier = ( LogicalDeviceDataValidationResultIdentifier )obj;

            // Comparing the formatted text is the same as comparing both IDs, since " - "
            // separates them without ambiguity.
            return UniqueDisplayIdentifier == validationIdentifier.UniqueDisplayIdentifier;
        }

        /// <summary>
        /// Overridden to get a hash code for this specific type.
        /// </summary>
        public override int GetHashCode()
        {
            // The hash comes from the same string that equality uses, so equal identifiers always
            // hash alike.
            return UniqueDisplayIdentifier.GetHashCode();
        }
    }
}
