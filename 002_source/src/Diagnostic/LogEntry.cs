namespace Framework.Interfaces.Diagnostic
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;

	/// <summary>
	/// A log entry object.
	/// </summary>
	[Serializable]
	public class LogEntry
	{
		/// <summary>
		/// The backing field for <see cref="Categories"/>.
		/// </summary>
		private ICollection<string> _categories;

		/// <summary>
		/// Initializes a new instance of the <see cref="LogEntry"/> class.
		/// </summary>
		public LogEntry()
		{
			// Information is the default for entries whose creator never sets Priority. An object
			// initializer runs after this line and can override it.
			Priority = LogPriority.Information;
			// The machine name is captured when the entry is created, not when it is written.
			InitializeMachineName();
		}

		/// <summary>
		/// Gets or sets the time of the log event.
		/// </summary>
		/// <value>The time of the log event.</value>
		public DateTimeOffset Timestamp { get; set; }

        /// <summary>
		/// Gets the name of the machine that emitted the log entry.
        /// </summary>
        /// <value>The name of the machine.</value>
        public string MachineName { get; private set; }

		/// <summary>
		/// Gets or sets the location where the log entry was produced.
		/// </summary>
		/// <value>The location.</value>
		public string Location { get; set; }

		/// <summary>
		/// Gets or sets the priority of the log entry.
		/// </summary>
		/// <value>The priority of the log entry.</value>
		public LogPriority Priority { get; set; }

		/// <summary>
		/// Gets the categories that apply to the log entry.
		/// </summary>
		/// <value>The categories.</value>
		public ICollection<string> Categories
		{
			get
			{
				// The list is created on first access, so Categories never returns null. Two
				// threads touching it for the first time at once could each create a list.
				if (_categories == null) { _categories = new List<string>(); }
				return _categories;
			}
		}

		/// <summary>
		/// A convienence method for adding multiple categories to the log entry.
		/// </summary>
		/// <param name="categories">The categories to add.</param>
		public void AddCategory(params string[] categories)
		{
			// A null array is ignored. Null elements inside the array are still added.
			if (categories == null) { return; }

			foreach (string category in categories)
			{
				// Duplicates are skipped with a case-sensitive linear search. Repeats within the
				// same call are dropped too, because the list grows as the loop runs.
				if (!Categories.Contains(category))
				{
					Categories.Add(category);
				}
			}
		}

		/// <summary>
		/// Gets or sets the message represented by the log entry.
		/// </summary>
		/// <value>The message.</value>
		public string Message { get; set; }

		/// <summary>
		/// Gets or sets extended information to be provided with the log entry.
		/// </summary>
		/// <value>Extended information.</value>
		public object ExtendedInformation { get; set; }

		/// <summary>
		/// Provides a string representation of the log entry.
		/// </summary>
		/// <returns>A string representation of the log entry.</returns>
		public override string ToString()
		{
			return string.Format("LogEntry[Location:{0};Priority:{1};Message:{2}]", Location, Priority, Message);
		}

		/// <summary>
		/// Creates a log entry.
		/// </summary>
		/// <param name="location">The location.</param>
		/// <param name="categories">The categories.</param>
		/// <param name="priority">The priority.</param>
		/// <param name="errorMessage">The error message.</param>
		/// <returns>A new <see cref="LogEntry"/> populated with the specified values and current timestamp.</returns>
		public static LogEntry Create(string location, IEnumerable<string> categories, LogPriority priority, string errorMessage)
		{
			// The timestamp is taken in UTC, so its offset is always zero.
			return Create(DateTimeOffset.UtcNow, location, categories, priority, errorMessage);
		}

		/// <summary>
		/// Creates a log entry.
		/// </summary>
		/// <param name="timestamp">The timestamp.</param>
		/// <param name="location">The location.</param>
		/// <param name="categories">The categories.</param>
		/// <param name="priority">The priority.</param>
		/// <param name="errorMessage">The error message.</param>
		/// <returns>A new <see cref="LogEntry"/> populated with the specified values.</returns>
		public static LogEntry Create(DateTimeOffset timestamp, string location, IEnumerable<string> categories, LogPriority priority, string errorMessage)
		{
			var logEntry = new LogEntry
				{
					Timestamp = timestamp,
					Location = location,
					Priority = priority,
					Message = errorMessage,
				};

			if (categories != null)
			{
				// The sequence is materialized once here and then de-duplicated by AddCategory.
				logEntry.AddCategory(categories.ToArray());
			}

			return logEntry;
		}

		/// <summary>
		/// Initializes the machine name.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private void InitializeMachineName()
		{
			try
			{
				MachineName = Environment.MachineName;
			}
			catch (Exception ex)
			{
				// Any failure reading the name is turned into text, so constructing a log entry
				// never throws from this lookup.
				MachineName = "Could not read machine name: " + ex.Message;
			}
		}
	}
}
