namespace SoftwareAlarms.Core.Model
{
	using ValreNex.Classification;
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Source filter of a rule. Each name gets the realtime namespace prefix.
	/// </summary>
	public class AlarmRuleSources
	{
		/// <summary>
		/// The Realtime source namespace prefix
		/// </summary>
		public static string RealtimeSourceNamespacePrefix = "IONEnterprise";

		public string SourceFilter { get; set; } = string.Empty;

		/// <summary>
		/// Get the list of sources that matches this rule.  A comma separated list of source names is supported.
		/// </summary>
		/// <returns>A list of matching source filters.</returns>
		public List<SourceName> GetMatchingSources()
		{
			var result = new List<SourceName>();

			// A null filter is replaced with empty here, so this getter can change SourceFilter.
			// No sources means a sourceless alarm.
			if (string.IsNullOrEmpty(this.SourceFilter))
			{
				this.SourceFilter = string.Empty;
				return result; // sourceless alarm
			}

			// Empty entries are dropped but not trimmed. "a,,b" gives two sources, and "a, b"
			// keeps " b" with its space. Duplicates are kept.
			var arr = this.SourceFilter.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);
			foreach (var s in arr)
			{
				result.Add(new SourceName(RealtimeSourceNamespacePrefix, s));
			}
			return result;
		}
	}
}
