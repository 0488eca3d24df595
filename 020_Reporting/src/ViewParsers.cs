/*
 * Turns serialized view arguments into flat argument/property/value triples. Each parser subclass
 * tries to read the text as one argument type and adds entries to its own value list. GetValues
 * returns those entries when parsing succeeds. It returns null when parsing fails or the
 * serializer throws SerializationException, so a caller can fall through to the next parser.
 * DefaultPropertyParser accepts any text as a single value with no property.
 */
namespace ValreNex.Reporting.View.Provider
{
    #region Namespaces

    using System;
    using System.Collections.Generic;
    using Data.DataSetFilters.Definitions.Value;
    using Serialization;
    using ViewArguments;

    #endregion

    public abstract class ArgumentPropertyParsers
    {
        /// <summary>
        /// Entries accumulate for the life of the instance, so a reused parser would also return
        /// values from earlier calls.
        /// </summary>
        private readonly List<ArgumentPropertyValue> m_ValueList = new List<ArgumentPropertyValue>();

        private IStringSerializer m_Serializer;

        protected IStringSerializer StringSerializer
        {
            get
            {
                // The serializer is obtained on first use and then reused.
                if (m_Serializer == null)
                {
                    m_Serializer = ViewSerializerFactory.GetStringSerializer();
                }
                return m_Serializer;
            }
        }

        protected abstract bool ParseValues(string argumentName, string data);

        protected List<ArgumentPropertyValue> ValueList { get { return m_ValueList; } }

        /// <summary>
        /// Returns null when ParseValues reports failure or a SerializationException is raised;
        /// other exceptions reach the caller.
        /// </summary>
        public ArgumentPropertyValue[] GetValues(string argumentName, string data)
        {
            ArgumentPropertyValue[] values = null;
            try
            {
                if (ParseValues(argumentName, data))
                {
                    values = m_ValueList.ToArray();
                }
            }
            catch (SerializationException)
            {
                return null;
            }
            return values;
        }
    }

    public class SourceSelectionPropertyParser : ArgumentPropertyParsers
    {
        public const string SourceIdProperty = @"SourceID";        

        protected override bool ParseValues(string argumentName, string data)
        {
            bool isValid = false;

            SourceIdListArgument sourceIdListArguments = new SourceIdListArgument();

            // Adds one entry per source id, each with the SourceID property. An empty id list
            // still counts as success and yields an empty array.
            if (StringSerializer.TryDeserialize(data, out sourceIdListArguments))
            {
                isValid = true;
                foreach (var id in sourceIdListArguments.SourceIdList)
                {
                    ValueList.Add(new ArgumentPropertyValue(argumentName, SourceIdProperty, id));
                }
            }

            return isValid;
        }
    }

    public class MeasurementSelectionPropertyParser : ArgumentPropertyParsers
    {
        public const string MeasurementIdProperty = @"MeasurementID";

        protected override bool ParseValues(string argumentName, string data)
        {
            bool isValid = false;

            MeasurementIdListArgument MeasurementIdListArguments = new MeasurementIdListArgument();

            if (StringSerializer.TryDeserialize(data, out MeasurementIdListArguments))
            {
                isValid = true;
                foreach (var id in MeasurementIdListArguments.MeasurementIdList)
                {
                    // Ids are converted with ToString because the values are stored as text.
                    ValueList.Add(new ArgumentPropertyValue(argumentName, MeasurementIdProperty, id.ToString()));
                }
            }

            return isValid;
        }
    }

    public class DateRangePropertyParser : ArgumentPropertyParsers
    {
        public const string StartDateProperty = @"StartDate";
        public const string EndDateProperty = @"EndDate";
        public const string SqlServerDateFormat = @"yyyy-MM-dd HH:mm:ss";

        public const string TimeZoneProperty = @"TimeZone";

        protected override bool ParseValues(string argumentName, string data)
        {
            bool isValid = false;

            DateRangeArgument dateRangeArguments = new DateRangeArgument();

            if (StringSerializer.TryDeserialize(data, out dateRangeArguments))
            {
                isValid = true;
                // Dates use a sortable 24-hour pattern with seconds, so five past one in the
                // afternoon is written as 13:05:00.
                ValueList.Add(new ArgumentPropertyValue(argumentName, StartDateProperty, dateRangeArguments.StartDate.ToString(SqlServerDateFormat)));
                ValueList.Add(new ArgumentPropertyValue(argumentName, EndDateProperty, dateRangeArguments.EndDate.ToString(SqlServerDateFormat)));

                // A custom zone contributes its configured name; any other selection contributes
                // the enum member name.
                string timeZone = dateRangeArguments.SelectedTimeZone == DateRangeArgument.TimeZoneType.Custom ?
                    dateRangeArguments.CustomTimeZoneName : dateRangeArguments.SelectedTimeZone.ToString();

                ValueList.Add(new ArgumentPropertyValue(argumentName, TimeZoneProperty, timeZone));
            }

            return isValid;
        }
    }

    public class DefaultPropertyParser : ArgumentPropertyParsers
    {
        protected override bool ParseValues(string argumentName, string data)
        {
            // The whole data string becomes the value and the property stays null. Because this
            // parser always succeeds, it acts as the catch-all.
            ArgumentPropertyValue value = new ArgumentPropertyValue(argumentName, data);
            ValueList.Add(value);
            return true;
        }
    }

    /// <summary>
    /// Immutable triple; the two-argument constructor leaves Property null.
    /// </summary>
    public class ArgumentPropertyValue
    {
        private readonly string m_Argument;
        private readonly string m_Property;
        private readonly string m_Value;

        public ArgumentPropertyValue(string argument, string value)
            : this(argument, null, value)
        {
        }

        public ArgumentPropertyValue(string argument, string property, string value)
        {
            m_Argument = argument;
            m_Property = property;
            m_Value = value;
        }

        public string Property
        {
            get { return m_Property; }
        }

        public string Value
        {
            get { return m_Value; }
        }

        public string Argument
        {
            get { return m_Argument; }
        }
    }
}
