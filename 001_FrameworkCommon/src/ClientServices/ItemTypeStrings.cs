namespace Framework.Common.ClientServices
{
    /// <summary>
    /// Frequently used Framework configuration itemType strings.
    /// </summary>
    public static class ItemTypeStrings
    {
        /// <summary>
        /// ItemType for configuration items for internationalization display settings.
        /// </summary>
        public static readonly string InternationalizationSettings = "InternationalizationSettings";
    }
}
