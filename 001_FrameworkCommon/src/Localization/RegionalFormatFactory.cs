using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Framework.Interfaces.Internationalization;

namespace Framework.Common.Localization
{
	/// <summary>
	/// Snapshot of the thread cultures taken at construction, flattened into one
	/// RegionalFormatSettings per call.
	/// </summary>
	public class RegionalFormatFactory
	{
		public CultureInfo Culture { get; private set; }
		public CultureInfo UICulture { get; private set; }

		/// <summary>
		/// The cultures are read once here, so a later change to the thread's culture does not
		/// affect an existing instance.
		/// </summary>
		public RegionalFormatFactory()
		{
			UICulture = Thread.CurrentThread.CurrentUICulture;
			Culture = Thread.CurrentThread.CurrentCulture;
		}

		public RegionalFormatSettings GetSettings(RegionalSettings regionalSettings)
		{
			// Any non-null RegionalSettings overrides the culture's symbol, even when its
			// PreferredCurrencySymbol is empty; only a null argument falls back to the culture.
			var currencySymbol = Culture.NumberFormat.CurrencySymbol;
			if (regionalSettings != null)
				currencySymbol = regionalSettings.PreferredCurrencySymbol;

			return new RegionalFormatSettings
			{
				Language = UICulture.ToString(),
				Region = Culture.ToString(),
				ShortDateFormat = Culture.DateTimeFormat.ShortDatePattern,
				ShortTimeFormat = Culture.DateTimeFormat.ShortTimePattern,
				LongTimeFormat = Culture.DateTimeFormat.LongTimePattern,
				LongDateFormat = Culture.DateTimeFormat.LongDatePattern,
				LongDetailTimeFormat = GetLongDetailTimeFormat(),
				MonthNames = GetMonthNames(),
				DayNames = GetDayNames(),
				AmPm = GetAmPm(),
				FirstDayOfWeek = (int)Culture.DateTimeFormat.FirstDayOfWeek,
				ThousandSeparator = Culture.NumberFormat.NumberGroupSeparator,
				DecimalSeparator = Culture.NumberFormat.NumberDecimalSeparator,
				PercentageFormat = GetPercentageFormat(),
				PercentageSymbol = Culture.NumberFormat.PercentSymbol,
				CurrencyFormat = GetCurrencyFormat(currencySymbol),
				CurrencySymbol = currencySymbol
			};
		}

		private string GetLongDetailTimeFormat()
		{
			// Example: "HH:mm:ss" with "." becomes "HH:mm:ss.fff". "ss" is tested first so a
			// two-digit seconds specifier stays whole; a pattern without seconds is returned
			// unchanged.
			var format = Culture.DateTimeFormat.LongTimePattern;
			//There are two potentials usages here: two or more ss and one, one potential	 
			if (format.Contains("ss"))
				format = format.Replace("ss", "ss" + Culture.NumberFormat.NumberDecimalSeparator + "fff");
			else if (format.Contains("s"))
				format = format.Replace("s", "s" + Culture.NumberFormat.NumberDecimalSeparator + "fff");
			return format;
		}

		private string GetPercentageFormat()
		{
			//{0} is a representation of the number value. 
			var format = "{0}";
			// Values 0-3 of PercentPositivePattern map to a "{0}" template; any other value falls
			// back to "n %". Example: pattern 1 with "%" gives "{0}%".
			switch (Culture.NumberFormat.PercentPositivePattern)
			{
				case 1://n%
					format = "{0}" + Culture.NumberFormat.PercentSymbol;

					break;
				case 3://% n
					format = Culture.NumberFormat.PercentSymbol + " {0}";

					break;
				case 2://%n
					format = Culture.NumberFormat.PercentSymbol + "{0}";
					break;
				case 0://n %
				default:
					format = "{0} " + Culture.NumberFormat.PercentSymbol;
					break;
			}
			return format;
		}

		private string GetCurrencyFormat(string currencySymbol)
		{
			//{0} is a representation of the number value. 
			var format = "{0}";
			// Values 0-3 of CurrencyPositivePattern map to a "{0}" template using the chosen
			// symbol; other values fall back to "$n". Example: pattern 3 with "€" gives "{0} €".
			switch (Culture.NumberFormat.CurrencyPositivePattern)
			{
				case 1://n$
					format = "{0}" + currencySymbol;

					break;
				case 3://n $
					format = "{0} " + currencySymbol;

					break;
				case 2://$ n
					format = currencySymbol + " {0}";

					break;
				case 0://$n
				default:
					format = currencySymbol + "{0}";
					break;
			}
			return format;
		}

		private IEnumerable<string> GetAmPm()
		{
			//The return here is the mobile format. Mobile doesn't think that AM/PM can be three different languages, while the client does. 
			//Mobile can't change it's format dynamically for the past, future, day, night dates which is super stuipd. 
			//Do not call AMDesignator in a choose your weapon fashion. 
			var am = Culture.DateTimeFormat.AMDesignator;
			var pm = Culture.DateTimeFormat.PMDesignator;
			// The pair is repeated so the list always holds four entries.
			return new[] { am, pm, am, pm };
		}

		private IEnumerable<string> GetDayNames()
		{
			// Blank entries are dropped, then abbreviated names come before full names: 7 + 7 = 14
			// items for days.
			var abbreviated = Culture.DateTimeFormat.AbbreviatedDayNames.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.ToString(Culture));
			var fullnames = Culture.DateTimeFormat.DayNames.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.ToString(Culture));
			return abbreviated.Concat(fullnames).ToArray();
		}

		private IEnumerable<string> GetMonthNames()
		{
			// The calendar arrays have 13 slots; a blank 13th is dropped, so a 12-month calendar
			// yields 12 + 12 = 24 items.
			var abbreviated = Culture.DateTimeFormat.AbbreviatedMonthNames.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.ToString(Culture));
			var fullnames = Culture.DateTimeFormat.MonthNames.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.ToString(Culture));
			return abbreviated.Concat(fullnames).ToArray();
		}
	}
}
