/*
 * A data contract of display formats for one language and region. Every property is a DataMember,
 * so all of them are written when the object is serialized; nothing here fills in or checks the
 * values.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Framework.Common.Localization
{
	/// <summary>
	/// The formats of a language and region that a client shows dates, times and numbers with.
	/// </summary>
	[DataContract]
	public class RegionalFormatSettings
	{
		[DataMember] public string Language { get; set; }
		[DataMember] public string Region { get; set; }
		[DataMember] public string ShortDateFormat { get; set; }
		[DataMember] public string ShortTimeFormat { get; set; }
		[DataMember] public string LongTimeFormat { get; set; }
		[DataMember] public string LongDateFormat { get; set; }
		[DataMember] public string LongDetailTimeFormat { get; set; }
		[DataMember] public IEnumerable<string> MonthNames { get; set; }
		[DataMember] public IEnumerable<string> DayNames { get; set; }
		[DataMember] public IEnumerable<string> AmPm { get; set; }
		[DataMember] public int FirstDayOfWeek { get; set; }
		/// <summary>
		/// The separators and symbols are strings rather than characters, so a value several
		/// characters long can be carried.
		/// </summary>
		[DataMember] public string ThousandSeparator { get; set; }
		[DataMember] public string DecimalSeparator { get; set; }
		[DataMember] public string PercentageFormat { get; set; }
		[DataMember] public string PercentageSymbol { get; set; }
		[DataMember] public string CurrencyFormat { get; set; }
		[DataMember] public string CurrencySymbol { get; set; }
	}
}
