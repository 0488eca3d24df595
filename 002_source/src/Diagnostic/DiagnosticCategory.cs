namespace Framework.Interfaces.Diagnostic
{
	/// <summary>
	/// Defines a number of well-known categories for diagnostics logging.
	/// </summary>
	public static class DiagnosticCategory
	{
		/// <summary>
		/// Used to describe communication-related log events.
		/// </summary>
		public const string Communication = "Communication";

		/// <summary>
		/// Configuration-based diagnostic events.
		/// </summary>
		public const string Configuration = "Configuration";

		/// <summary>
		/// Represents a database category.
		/// </summary>
		public const string Database = "Database";

		/// <summary>
		/// A default category.
		/// </summary>
		public const string Default = "General";

		/// <summary>
		/// A general category.
		/// </summary>
		public const string General = "General";

		/// <summary>
		/// Initialization category.
		/// </summary>
		public const string Initialization = "Initialization";

		/// <summary>
		/// A log system failure category.
		/// </summary>
		public const string LogSystemFailure = "LogSystemFailure";
	}
}
