namespace Framework.Interfaces.Diagnostic
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Contains convienence methods for working with the <see cref="ILogger"/>.
	/// </summary>
	[LogCollector]
	public static class LoggerExtensionMethods
	{
		/// <summary>
		/// Logs an entry.
		/// </summary>
		/// <param name="logger">The logger.</param>
		/// <param name="location">The location.</param>
		/// <param name="categories">The categories.</param>
		/// <param name="priority">The priority.</param>
		/// <param name="errorMessage">The error message.</param>
		public static void Log(
				this ILogger logger,
				string location,
				IEnumerable<string> categories,
				LogPriority priority,
				string errorMessage)
		{
			// A null logger fails here, before any entry is built; the other arguments go to
			// LogEntry.Create unchecked.
			if (logger == null) { throw new ArgumentNullException("logger"); }

			LogEntry entry = LogEntry.Create(location, categories, priority, errorMessage);

			logger.Log(entry);
		}

		/// <summary>
		/// Logs an entry.
		/// </summary>
		/// <param name="logger">The logger.</param>
		/// <param name="location">The location.</param>
		/// <param name="categories">The categories.</param>
		/// <param name="priority">The priority.</param>
		/// <param name="format">The format.</param>
		/// <param name="arg">The arguments.</param>
		public static void Log(
					this ILogger logger,
					string location,
					IEnumerable<string> categories,
					LogPriority priority,
					string format,
					params object[] arg)
		{
			// The message is formatted before Log checks the logger, so a null logger still costs
			// one format call before ArgumentNullException is thrown.
			string errorMessage = SafeStringFormat(format, arg);

			Log(logger, location, categories, priority, errorMessage);
		}

		/// <summary>
		/// Logs a verbose message.
		/// </summary>
		/// <param name="logger">The logger.</param>
		/// <param name="location">The location.</param>
		/// <param name="categories">The categories.</param>
		/// <param name="format">The format.</param>
		/// <param name="arg">The arg.</param>
		public static void LogVerbose(
								this ILogger logger,
								string location,
								IEnumerable<string> categories,
								string format,
								params object[] arg)
		{
			// Each priority wrapper only fixes the priority; formatting and the null check happen
			// in the shared Log overloads.
			Log(logger, location, categories, LogPriority.Verbose, format, arg);
		}

		/// <summary>
		/// Logs a debug message.
		/// </summary>
		/// <param name="logger">The logger.</param>
		/// <param name="location">The location.</param>
		/// <param name="categories">The categories.</param>
		/// <param name="format">The format.</param>
		/// <param name="arg">The arg.</param>
		public static void LogDebug(
								this ILogger logger,
								string location,
								IEnumerable<string> categories,
								string format,
								params object[] arg)
		{
			Log(logger, location, categories, LogPriority.Debug, format, arg);
		}

		/// <summary>
		/// Logs an information message.
		/// </summary>
		/// <param name="logger">The logger.</param>
		/// <param name="location">The location.</param>
		/// <param name="categories">The categories.</param>
		/// <param name="format">The format.</param>
		/// <param name="arg">The arg.</param>
		public static void LogInformation(
								this ILogger logger,
								string location,
								IEnumerable<string> categories,
								string format,
								params object[] arg)
		{
			Log(logger, location, categories, LogPriority.Information, format, arg);
		}

		/// <summary>
		/// Logs a warning message.
		/// </summary>
		/// <param name="logger">The logger.</param>
		/// <param name="location">The location.</param>
		/// <param name="categories">The categories.</param>
		/// <param name="format">The format.</param>
		/// <param name="arg">The arg.</param>
		public static void LogWarning(
								this ILogger logger,
								string location,
								IEnumerable<string> categories,
								string format,
								params object[] arg)
		{
			Log(logger, location, categories, LogPriority.Warning, format, arg);
		}

		/// <summary>
		/// Logs a warning message.
		/// </summary>
		/// <param name="logger">The logger.</param>
		/// <param name="exception">The exception encountered.</param>
		/// <param name="location">The location.</param>
		/// <param name="categories">The categories.</param>
		/// <param name="format">The format.</param>
		/// <param name="arg">The arg.</param>
		public static void LogWarning(
						this ILogger logger,
						Exception exception,
						string location,
						IEnumerable<string> categories,
						string format,
						params object[] arg)
		{
			// This overload builds the entry itself instead of calling Log, so it can attach the
			// exception before the entry reaches the logger.
			if (logger == null) { throw new ArgumentNullException("logger"); }

			string errorMessage = SafeStringFormat(format, arg);

			LogEntry logEntry = LogEntry.Create(location, categories, LogPriority.Warning, errorMessage);
			// The exception is stored as given; a null exception is not rejected here.
			logEntry.ExtendedInformation = exception;

			logger.Log(logEntry);
		}

		/// <summary>
		/// Logs a error message.
		/// </summary>
		/// <param name="logger">The logger.</param>
		/// <param name="location">The location.</param>
		/// <param name="categories">The categories.</param>
		/// <param name="format">The format.</param>
		/// <param name="arg">The arg.</param>
		public static void LogError(
							this ILogger logger,
							string location,
							IEnumerable<string> categories,
							string format,
							params object[] arg)
		{
			Log(logger, location, categories, LogPriority.Error, format, arg);
		}

		/// <summary>
		/// Logs an error.
		/// </summary>
		/// <param name="logger">The logger.</param>
		/// <param name="exception">The exception.</param>
		/// <param name="location">The location.</param>
		/// <param name="categories">The categories.</param>
		/// <param name="format">The format.</param>
		/// <param name="arg">The arguments.</param>
		public static void LogError(
							this ILogger logger,
							Exception exception,
							string location,
							IEnumerable<string> categories,
							string format,
							params object[] arg)
		{
			if (logger == null) { throw new ArgumentNullException("logger"); }

			string errorMessage = SafeStringFormat(format, arg);

			LogEntry logEntry = LogEntry.Create(location, categories, LogPriority.Error, errorMessage);
			// Same order as the warning overload: format, create, attach the exception, then log.
			logEntry.ExtendedInformation = exception;

			logger.Log(logEntry);
		}


		/// <summary>
		/// Converts categories to a category collection.
		/// </summary>
		/// <param name="categories">The categories.</param>
		/// <returns>An array holding the categories, or null.</returns>
		public static IEnumerable<string> ToList(params string[] categories)
		{
			// Only an explicit null array reaches here; calling with no arguments gives an empty
			// array and returns an empty collection, not null.
			if (categories == null) { return null; }

			// ToArray makes a new array, so later changes to the caller's array don't alter the
			// returned categories.
			return categories.ToArray();
		}

		/// <summary>
		/// Converts a string into a <see cref="IEnumerable{string}"/>.
		/// </summary>
		/// <param name="category">The category.</param>
		/// <returns>A list that contains a single string or null.</returns>
		public static IEnumerable<string> ToCategory(this string category)
		{
			// Null, empty and whitespace-only names all give null instead of a one-element list,
			// so callers get no category rather than a blank one.
			if (!string.IsNullOrWhiteSpace(category))
			{
				return new[] { category };
			}

			return null;
		}

		/// <summary>
		/// Safely formats a message.
		/// </summary>
		/// <param name="format">The format.</param>
		/// <param name="arg">The arg.</param>
		/// <returns>A formatted message.</returns>
		public static string SafeStringFormat(this string format, params object[] arg)
		{
			try
			{
				// A null format is not caught here: string.Format throws ArgumentNullException for
				// it.
				return string.Format(format, arg);
			}
			catch (FormatException)
			{
				// On bad placeholders the raw format is logged instead of throwing; e.g. "{0} of
				// {1}" with one argument returns "{0} of {1}" unchanged.
				return format;
			}
		}
	}
}
