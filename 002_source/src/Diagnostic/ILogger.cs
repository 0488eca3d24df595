namespace Framework.Interfaces.Diagnostic
{
	/// <summary>
	/// Minimal logging contract: implementers receive each LogEntry through this one method.
	/// </summary>
	public interface ILogger
    {
        /// <summary>
        /// Logger.
        /// </summary>
        /// <param name="entry">Type of LogEntry.</param>
        void Log(LogEntry entry);
    }
}
