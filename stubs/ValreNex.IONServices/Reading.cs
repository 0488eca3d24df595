// Stand-in for the maker's ValreNex.IONServices library: one reading of a source's measurement, its value with
// the times (UTC) its value, status and quality were last set.
using System;
using System.Globalization;
using ValreNex.IONServices.Common.Calculations;

namespace ValreNex.IONServices
{
    public class Reading
    {
        /// <summary>An empty reading: no value, quality Unknown, status Good, no times.</summary>
        public Reading()
        {
            Quality = QualityCode.Unknown;
            Status = StatusCode.Good;
        }

        /// <summary>A copy of the other reading.</summary>
        public Reading(Reading other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            ID = other.ID;
            Value = other.Value;
            ValueTimeUTC = other.ValueTimeUTC;
            Status = other.Status;
            StatusTimeUTC = other.StatusTimeUTC;
            Quality = other.Quality;
            QualityTimeUTC = other.QualityTimeUTC;
        }

        /// <summary>The source and measurement this reading is of.</summary>
        public SourceMeasurement ID { get; set; }

        /// <summary>The value: a number, a Boolean, a text, or an ErrorCode when the quality is uncertain.</summary>
        public object Value { get; set; }

        public DateTime ValueTimeUTC { get; set; }

        public StatusCode Status { get; set; }

        public DateTime StatusTimeUTC { get; set; }

        public QualityCode Quality { get; set; }

        public DateTime QualityTimeUTC { get; set; }

        /// <summary>The source and measurement this reading is of (ID).</summary>
        public SourceMeasurement GetSourceMeasurement()
        {
            return ID;
        }

        /// <summary>
        /// When the reading last changed: the latest of its value, status and quality times (unset times are
        /// left out), as UTC; DateTime.MinValue when none is set.
        /// </summary>
        public DateTime LatestValidStatusTimeUtc()
        {
            DateTime latest = DateTime.MinValue;
            foreach (DateTime time in new[] { ValueTimeUTC, StatusTimeUTC, QualityTimeUTC })
            {
                if (time != default(DateTime) && time > latest)
                {
                    latest = time;
                }
            }
            return AsUtc(latest);
        }

        /// <summary>When the value was last set (UTC); the latest status time when it has no value time.</summary>
        public DateTime LatestValidValueTimeUtc()
        {
            return ValueTimeUTC != default(DateTime) ? AsUtc(ValueTimeUTC) : LatestValidStatusTimeUtc();
        }

        /// <summary>The value as a number (NaN when it is not one).</summary>
        public double ValueAsDouble()
        {
            return ValueConversion.ToDouble(Value);
        }

        /// <summary>The value as a Boolean (a non-zero number, "true" or "on").</summary>
        public bool ValueAsBool()
        {
            return ValueConversion.ToBoolean(Value);
        }

        /// <summary>The value as text, a number with the given count of decimals.</summary>
        public string ValueAsString(int decimals)
        {
            return ValueConversion.ToText(Value, decimals);
        }

        /// <summary>The value as invariant text, a number in its shortest round-trip form.</summary>
        public string ValueText()
        {
            if (Value is double)
            {
                return ((double)Value).ToString("R", CultureInfo.InvariantCulture);
            }
            return Value == null ? string.Empty : Convert.ToString(Value, CultureInfo.InvariantCulture);
        }

        /// <summary>The quality and status, e.g. "Good/Good", "Uncertain/NA" (aliased codes by their short name).</summary>
        public string StatusText()
        {
            string quality;
            switch (Quality)
            {
                case QualityCode.Good: quality = "Good"; break;
                case QualityCode.Bad: quality = "Bad"; break;
                case QualityCode.Uncertain: quality = "Uncertain"; break;
                default: quality = Quality.ToString(); break;
            }
            return quality + "/" + (Status == StatusCode.Good ? "Good" : Status.ToString());
        }

        /// <summary>When the reading last changed, in the local time of this computer, "yyyy-MM-dd HH:mm:ss.fff".</summary>
        public string TimestampTextLocal()
        {
            DateTime latest = LatestValidStatusTimeUtc();
            return latest == DateTime.MinValue
                ? string.Empty
                : latest.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} = {1} ({2}) at {3:o}",
                ID, ValueText(), StatusText(), LatestValidStatusTimeUtc());
        }

        private static DateTime AsUtc(DateTime time)
        {
            if (time.Kind == DateTimeKind.Local)
            {
                return time.ToUniversalTime();
            }
            return time.Kind == DateTimeKind.Utc ? time : DateTime.SpecifyKind(time, DateTimeKind.Utc);
        }
    }
}
