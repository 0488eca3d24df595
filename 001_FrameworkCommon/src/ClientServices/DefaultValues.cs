namespace Framework.Common.ClientServices
{
    /// <summary>
    /// Commonly used default values.
    /// </summary>
    public static class DefaultValues
    {
        /// <summary>
        /// The United States "en-US" designation.
        /// </summary>
        public static readonly string EnglishUsRegion = "en-US";

        /// <summary>
        /// Default currency symbol.
        /// </summary>
        public static readonly string DollarSign = "$";

        /// <summary>
        /// Default language.
        /// </summary>
        public static readonly string EnglishLanguage = "en";
    }
}
