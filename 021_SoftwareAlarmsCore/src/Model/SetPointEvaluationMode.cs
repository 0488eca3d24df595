namespace SoftwareAlarms.Core.Model
{
    /// <summary>
    /// Relational operator types.
    /// </summary>
    [System.Flags]
    public enum SetPointEvaluationMode
    {
        /// <summary>
        /// >= relation.
        /// </summary>
        GreaterThanOrEqual = byte.MinValue,

        /// <summary>
        /// > relation.
        /// </summary>
        GreaterThan = 1,

        /// <summary>
        /// <= relation.
        /// </summary>
        LesserThanOrEqual = 2,

        /// <summary>
        /// < relation.
        /// </summary>
        LesserThan = 1 << 2,

        /// <summary>
        /// Equality relation.
        /// </summary>
        Equal = 1 << 3,

        /// <summary>
        /// Non-equality relation.
        /// </summary>
        NotEqual = 1 << 4,
    }
}
