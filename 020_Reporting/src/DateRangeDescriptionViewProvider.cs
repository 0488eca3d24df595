/*
 * Exposes a report view that returns the requested date range as one data row. Each argument
 * envelope passed to DeserializeViewArgument is decoded into the stored DateRangeArgument. GetData
 * later builds an empty table from the schema and adds start, end and time zone in schema column
 * order.
 */
using System.ComponentModel.Composition;
using System.Data;

using ValreNex.Data;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.Processor;
using ValreNex.Reporting.View.ViewArguments;

namespace ValreNex.Reporting.View.Provider
{
    [Export(typeof(IViewProvider))]
    public class DateRangeDescriptionViewProvider : ViewProviderBase
    {
        private DateRangeArgument m_DateRange;
        private readonly DateRangeDescriptionSchema m_TableSchema = new DateRangeDescriptionSchema();

        protected override ITableSchema TableSchema
        {
            get { return m_TableSchema; }
        }

        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            // A null envelope is ignored, leaving any earlier date range in place, and GetRawData
            // reads that stored range.
            if (argument == null)
            {
                return;
            }

            // ArgumentName is not checked here: any non-null envelope is decoded as a date range.
            DeserializeDateRangeArgument(argument);
        }

        protected override DataTable GetData()
        {
            DataTable data = GetRawData();

            return data;
        }

        public override string[] GetArgumentNames()
        {
            string[] argumentNames = new string[1] { "DateRange" };

            return argumentNames;
        }

        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }

        public override string Name
        {
            get { return "ReportView_DateRangeArgumentDescription"; }
        }

        private void DeserializeDateRangeArgument(ArgumentEnvelope argument)
        {
            // A payload that fails to decode raises ArgumentDeserializationException naming the
            // argument, instead of continuing with no range.
            if (!Serializer.TryDeserialize<DateRangeArgument>(argument.ArgumentData, out m_DateRange))
            {
                throw new ArgumentDeserializationException("DateRange", typeof(DateRangeArgument));
            }
        }

        private DataTable GetRawData()
        {
            DataTable data = GetSampleDataTable();
            // Values are positional and must follow the schema order: start, end, time zone.
            data.Rows.Add(m_DateRange.StartDate, m_DateRange.EndDate, m_DateRange.SelectedTimeZone);

            return data;
        }
    }
}
