namespace Framework.Common.ManagedExtensibilityFramework
{
    /// <summary>
    /// Metadata class for load-time attribution by name.
    /// </summary>
    public interface INameMetadata
    {
        /// <summary>This interface provides an extensible Name property which can be used for initialization-time attribution of Services to the User Interface Process.</summary>
        string Name { get; }
    }
}
