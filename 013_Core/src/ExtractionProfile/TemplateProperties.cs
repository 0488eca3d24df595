namespace DraveDex.Cloud.Core.ExtractionProfile
{
    /// <summary>
    /// List of properties for templates of instances to return
    /// </summary>
    public static class TemplateProperties
    {
        /// <summary>The unique ID of the template</summary>
        public const string Id = "id";

        /// <summary>The display name of the template</summary>
        public const string DisplayName = "display-name";

        /// <summary>The version of the template</summary>
        public const string Version = "version";

        /// <summary>The set of mappings for the input</summary>
        public const string Entries = "entries";
    }
}
