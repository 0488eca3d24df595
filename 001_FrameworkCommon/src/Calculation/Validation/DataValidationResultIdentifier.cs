using System.Diagnostics.CodeAnalysis;


namespace Framework.Common.Calculation.Validation
{
    /// <summary>
    /// This is an identity structure which describes the source of a data error.
    /// </summary>
    public class DataValidationResultIdentifier
    {
        /// <summary>
        /// Gets a unique display identifier for this type of data integrity issue.
        /// </summary>
        public virtual string UniqueDisplayIdentifier
        {
            // Requires AssociatedRequestColumn to be set. This compares by DisplayName, not alias,
            // so two columns equal as RequestColumns can still give distinct identifiers.
            get { return AssociatedRequestColumn.DisplayName; }
        }

        /// <summary>
        /// The request column associated with this identifier.
        /// </summary>
        public RequestColumn AssociatedRequestColumn { get; set; }

        /// <summary>
        /// Constructor which takes in an associated request column.
        /// </summary>
        /// <param name="associatedRequestColumn">The associated request column for the data integrity issue.</param>
        public DataValidationResultIdentifier( RequestColumn associatedRequestColumn )
        {
            // The column can be replaced later through the public setter, which changes equality
            // and hash, so don't replace it while the identifier is hashed.
            AssociatedRequestColumn = associatedRequestColumn;
        }

        /// <summary>
        /// Overridden to check if two data validation identifiers are equal.
        /// </summary>
        public override bool Equals( object obj )
        {
            // Check ref equality. If this is null or different type, cannot be equal.
            if ( obj == null || GetType() != obj.GetType() )
            {
                return false;
            }
            var validationIdentifier = ( DataValidationResultIdentifier )obj;

            // Goes through the virtual UniqueDisplayIdentifier, so a subclass redefines identity
            // by overriding that property alone.
            return UniqueDisplayIdentifier == validationIdentifier.UniqueDisplayIdentifier;
        }

        /// <summary>
        /// Overridden to provide a hash code for this DataValidationResultIdentifier.
        /// </summary>
        public override int GetHashCode()
        {
            // A null DisplayName makes this throw.
            return UniqueDisplayIdentifier.GetHashCode();
        }
    }
}
