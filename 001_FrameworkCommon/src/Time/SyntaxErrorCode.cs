namespace Framework.Common.Time
{
    /// <summary>
    /// Identifies types of syntax errors that can occur when parsing a time range expression string.
    /// </summary>
    public enum SyntaxErrorCode
    {
        /// <summary>
        /// Represents general syntax errors.
        /// </summary>
        General,

        /// <summary>
        /// Represents an expression string opening bracket syntax error.
        /// </summary>
        MissingOpeningBracket,

        /// <summary>
        /// Represents an expression string closing bracket syntax error.
        /// </summary>
        MissingClosingBracket,

        /// <summary>
        /// Represents a missing independent dimension syntax error.
        /// </summary>
        MissingDependentDimension,

        /// <summary>
        /// Represents a duplicate dimension name dimension syntax error.
        /// </summary>
        DuplicateDimensionName,

        /// <summary>
        /// Represents an unknown operator syntax error.
        /// </summary>
        UnknownOperator,

        /// <summary>
        /// Represents a duplicate instance ID syntax error.
        /// </summary>
        DuplicateInstanceId,

        /// <summary>
        /// Represents a missing default instance syntax error.
        /// </summary>
        MissingDefaultInstance
    }
}
