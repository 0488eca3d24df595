namespace Framework.Common.ClientServices
{
    /// <summary>
    /// Commonly used key strings.
    /// </summary>
    public static class KeyStrings
    {
        /// <summary>
        /// ItemType for configuration items for language settings.
        /// </summary>
        public static readonly string DisplayLanguageSpecifier = "DisplayLanguageSpecifier";

        /// <summary>
        /// For configuration items for regional settings - this is the RFC4646 style
        /// locale string, e.g., en-US
        /// </summary>
        public static readonly string DisplayRegionSpecifier = "DisplayRegionSpecifier";

        /// <summary>
        /// For configuration items for regional settings - this is the 3-letter ISO currenuy
        /// code for the currency, e.g., USD.
        /// </summary>
        public static readonly string PreferredCurrencyCode = "PreferredCurrencyCode";

        /// <summary>
        /// For configuration items for regional settings - this is the symbol
        /// for the currency, e.g., $.
        /// </summary>
        public static readonly string PreferredCurrencySymbol = "PreferredCurrencySymbol";
    }
}
