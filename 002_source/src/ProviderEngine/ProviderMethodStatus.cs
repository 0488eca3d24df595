namespace Framework.Interfaces.ProviderEngine
{
    /// <summary>
    /// Unknown is value 0, so an unset status reads as Unknown.
    /// </summary>
    public enum ProviderMethodStatus
    {
        Unknown, // something wrong
        Running, // running normally
        Completed, // completed successfully
        Failed, // failed because method failed (e.g. returned false)
        TimedOut // failed because method timeout
    }
}
