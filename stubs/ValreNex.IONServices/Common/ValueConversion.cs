// Stand-in for the maker's ValreNex.IONServices library (its Common.Calculations part): turning a reading's value
// (a number, a Boolean, a text or an ErrorCode) into a number, a Boolean or a text.
using System;
using System.Globalization;

namespace ValreNex.IONServices.Common.Calculations
{
    public static class ValueConversion
    {
        /// <summary>The value as a number: a Boolean is 1 or 0, a text is parsed (invariant culture); NaN when it is none.</summary>
        public static double ToDouble(object value)
        {
            if (value == null || value is ErrorCode)
            {
                return double.NaN;
            }
            if (value is bool)
            {
                return (bool)value ? 1.0 : 0.0;
            }
            string text = value as string;
            if (text != null)
            {
                double parsed;
                return double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out parsed)
                    ? parsed
                    : double.NaN;
            }
            if (value is IConvertible)
            {
                try
                {
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    return double.NaN;
                }
                catch (InvalidCastException)
                {
                    return double.NaN;
                }
            }
            return double.NaN;
        }

        /// <summary>
        /// The value as a Boolean: a number is true when not zero, a text when it reads "true", "on" or a non-zero
        /// number; false otherwise.
        /// </summary>
        public static bool ToBoolean(object value)
        {
            if (value is bool)
            {
                return (bool)value;
            }
            string text = value as string;
            if (text != null)
            {
                text = text.Trim();
                bool flag;
                if (bool.TryParse(text, out flag))
                {
                    return flag;
                }
                if (string.Equals(text, "on", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            double number = ToDouble(value);
            return !double.IsNaN(number) && number != 0.0;
        }

        /// <summary>
        /// The value as text: a number (other than a Boolean or an ErrorCode) with the given count of decimals,
        /// anything else as its invariant text; empty when there is no value.
        /// </summary>
        public static string ToText(object value, int decimals)
        {
            if (value == null)
            {
                return string.Empty;
            }
            if (value is bool || value is ErrorCode || value is string || value is Enum)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            double number = ToDouble(value);
            if (double.IsNaN(number) || double.IsInfinity(number))
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return number.ToString("F" + Math.Max(0, decimals).ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }
    }
}
