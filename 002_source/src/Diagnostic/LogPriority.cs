namespace Framework.Interfaces.Diagnostic
{
	/// <summary>
	/// Log priority names utilized for console and logger messages from
	/// the platform.
	/// </summary>
	public enum LogPriority 
	{
		/// <summary>
		/// Verbose log priority.
		/// </summary>
		Verbose = 0,

		/// <summary>
		/// Debug log priority.
		/// </summary>
		Debug = 1,

		/// <summary>
		/// Information log priority.
		/// </summary>
		Information = 2,

		/// <summary>
		/// Warning log priority.
		/// </summary>
		Warning = 3,

		/// <summary>
		/// Error log priority.
		/// </summary>
		Error = 4
	}
}
