namespace Framework.Interfaces.Diagnostic
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Provides a abstraction over a logging location.
	/// </summary>
	[LogCollector]
	public class LogLocation
	{
		/// <summary>
		/// Gets or sets the location where log entries are produced.
		/// </summary>
		/// <value>The location.</value>
		public string Location { get; set; }

		/// <summary>
		/// Gets or sets the categories for the <see cref="LogLocation"/>.
		/// </summary>
		/// <value>The categories.</value>
		public IEnumerable<string> LocationCategories { get; set; }

		/// <summary>
		/// Gets the the logger to send entries to.
		/// </summary>
		/// <value>The logger.</value>
		public ILogger Logger { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="LogLocation" /> class.
		/// </summary>
		/// <param name="logger">The logger.</param>
		/// <param name="locationCategories">The list of categories to initialize the logging location with.</param>
		public LogLocation(ILogger logger, IEnumerable<string> locationCategories): this(logger)
		{
			// The chained constructor has already rejected a null logger. A null category list is
			// allowed and means the location adds no categories of its own.
			LocationCategories = locationCategories;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LogLocation" /> class.
		/// </summary>
		/// <param name="logger">The logger.</param>
		public LogLocation(ILogger logger)
		{
			if (logger == null) { throw new ArgumentNullException("logger"); }

			Logger = logger;
		}

		/// <summary>
		/// Logs an entry.
		/// </summary>
		/// <param name="categories">The categories.</param>
		/// <param name="priority">The priority.</param>
		/// <param name="message">The error message.</param>
		public void Log(
									IEnumerable<string> categories,
									LogPriority priority,
									string message)
		{
			// Location is passed as it stands and may be null.
			Logger.Log(Location, BuildLocationCategories(categories), priority, message);
		}

		/// <summary>
		/// Logs a error.
		/// </summary>
		/// <param name="categories">The categories.</param>
		/// <param name="extendedInformation">The exception.</param>
		/// <param name="priority">The priority.</param>
		/// <param name="errorMessage">The error message.</param>
		public void Log(
						IEnumerable<string> categories,
						object extendedInformation,
						LogPriority priority,
						string errorMessage)
		{
			// Location categories are merged with the caller's before the entry is built, so the
			// entry sees the combined list.
			LogEntry logEntry = LogEntry.Create(Location, BuildLocationCategories(categories), priority, errorMessage);
			logEntry.ExtendedInformation = extendedInformation;
			
			Logger.Log(logEntry);
		}
		
		/// <summary>
		/// Logs an entry.
		/// </summary>
		/// <param name="categories">The categories.</param>
		/// <param name="priority">The priority.</param>
		/// <param name="format">The format.</param>
		/// <param name="arg">The arguments.</param>
		public void Log(
								IEnumerable<string> categories,
								LogPriority priority,
								string format,
								params object[] arg)
		{
			// The message is formatted here, so the logger only ever receives finished text on
			// this path.
			string errorMessage = LoggerExtensionMethods.SafeStringFormat(format, arg);

			Log(categories, priority, errorMessage);
		}

		/// <summary>
		/// Logs a verbose message.
		/// </summary>
		/// <param name="categories">The categories.</param>
		/// <param name="format">The format.</param>
		/// <param name="arg">The arg.</param>
		public void LogVerbose(
									IEnumerable<string> categories,
									string format,
									params object[] arg)
		{
			Log(categories, LogPriority.Verbose, format, arg);
		}

		/// <summary>
		/// Logs a debug message.
		/// </summary>
		/// <param name="categories">The categories.</param>
		/// <param name="format">The format.</param>
		/// <param name="arg">The arg.</param>
		public void LogDebug(
									IEnumerable<string> categories,
									string format,
									params object[] arg)
		{
			Log(categories, LogPriority.Debug, format, arg);
		}

		/// <summary>
		/// Logs an information message.
		/// </summary>
		/// <param name="categories">The categories.</param>
		/// <param name="format">The format.</param>
		/// <param name="arg">The arg.</param>
		public void LogInformation(
										IEnumerable<string> categories,
										string format,
										params object[] arg)
		{
			Log(categories, LogPriority.Information, format, arg);
		}

		/// <summary>
		/// Logs a warning message.
		/// </summary>
		/// <param name="categories">The categories.</param>
		/// <param name="format">The format.</param>
		/// <param name="arg">The arg.</param>
		public void LogWarning(
										IEnumerable<string> categories,
										string format,
										params object[] arg)
		{
			Log(categories, LogPriority.Warning, format, arg);
		}

		/// <summary>
		/// Logs an error.
		/// </summary>
		/// <param name="exception">The exception.</param>
		/// <param name="categories">The categories.</param>
		/// <param name="format">The format.</param>
		/// <param name="arg">The arguments.</param>
		public void LogError(
								Exception exception,
								IEnumerable<string> categories,
								string format,
								params object[] arg)
		{
			// Unlike the other overloads, the format and arguments go to the logger unformatted
			// together with the exception, and formatting is left to it.
			Logger.LogError(exception, Location, BuildLocationCategories(categories), format, arg);
		}

		/// <summary>
		/// Logs a error message.
		/// </summary>
		/// <param name="categories">The categories.</param>
		/// <param name="format">The format.</param>
		/// <param name="arg">The arg.</param>
		public void LogError(
									IEnumerable<string> categories,
									string format,
									params object[] arg)
		{
			// An error without an exception goes through the plain Log path at Error priority.
			Log(categories, LogPriority.Error, format, arg);
		}

		private IEnumerable<string> BuildLocationCategories(IEnumerable<string> input)
		{
			// With no location categories, the caller's sequence is returned as the same instance,
			// and it may be null.
			var result = input;

			if (LocationCategories != null)
			{
				// A new list is built, so LocationCategories itself is never modified. Location
				// categories come first, then new caller categories in their order. For example,
				// location {"Db"} with input {"Net", "Db"} gives {"Db", "Net"}.
				var categories = new List<string>(LocationCategories);
				if (input != null)
				{
					// Where is evaluated lazily against the growing list, so duplicates inside the
					// input are also dropped.
					foreach (var inputCategory in input.Where(inputCategory => !categories.Contains(inputCategory)))
					{
						categories.Add(inputCategory);
					}
				}

				result = categories;
			}
			
			return result;
		}
	}
}
