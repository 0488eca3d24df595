using System;

namespace Framework.Common.ClientServices
{
    /// <summary>
    /// Commonly used item strings.
    /// </summary>
    public static class ItemStrings
    {
        /// <summary>
        /// String representing language settings item.
        /// </summary>
        public static readonly string LanguageSettings = "LanguageSettings";

        /// <summary>
        /// String representing regional settings item.
        /// </summary>
        public static readonly string RegionalSettings = "RegionalSettings";
    }
}
