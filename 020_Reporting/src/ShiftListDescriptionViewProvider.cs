/*
 * Turns a shift list argument into a table of shift names with start and end times.
 * DeserializeViewArgument stores the list. GetData writes one row per shift from each shift's time
 * range. Times use the short time pattern of the display region's culture. That pattern is looked
 * up once and then kept in a field for the life of the provider instance.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using ValreNex.Data;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.ViewArguments;

namespace ValreNex.Reporting.View.Provider
{
    [Export(typeof(IViewProvider))]
    public class ShiftListDescriptionViewProvider : ViewProviderBase
    {
        #region Variables

        /// <summary>
        /// Null until the first time is formatted. GetLocalizedShiftTime then fills it and reuses
        /// it, so this instance never picks up a later region change.
        /// </summary>
        private string m_DateTimeFormat;
        private readonly ShiftListDescriptionSchema m_TableSchema = new ShiftListDescriptionSchema();
        /// <summary>
        /// Set by DeserializeViewArgument; GetData enumerates its Shifts, so it must be set first.
        /// </summary>
        private ShiftListArgument m_ShiftList;

        #endregion

        #region Properties

        public override string Name
        {
            get
            {
                return "ReportView_ShiftListArgumentDescription";
            }
        }

        protected override ITableSchema TableSchema
        {
            get
            {
                return m_TableSchema;
            }
        }

        #endregion

        #region Methods


        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            if (argument != null)
                DeserializeShiftListArgument(argument);
        }

        protected override System.Data.DataTable GetData()
        {

            System.Data.DataTable rawData = GetRawData();
            return rawData;
        }

        public override string[] GetArgumentNames()
        {
            var result = new[]
            {
                "ShiftList"
            };
            return result;
        }

        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }


        #region Data Handling

        private void DeserializeShiftListArgument(ArgumentEnvelope argument)
        {
            if (!Serializer.TryDeserialize(argument.ArgumentData, out m_ShiftList))
                throw new ArgumentDeserializationException("ShiftList", typeof(ShiftListArgument));
        }

        private System.Data.DataTable GetRawData()
        {
            System.Data.DataTable result = GetSampleDataTable();
            foreach (Shift shift in m_ShiftList.Shifts)
            {
                // The row values are positional: the name, then the formatted start, then the
                // formatted end.
                DateRangeArgument timeRange = shift.GetTimeRange();
                result.Rows.Add(new object[]
                {
                    shift.Name,
                    GetLocalizedShiftTime(timeRange.StartDate),
                    GetLocalizedShiftTime(timeRange.EndDate)

                });
            }

            return result;
        }
        private String GetLocalizedShiftTime(DateTime time)
        {
            // CreateSpecificCulture throws for a region name it doesn't recognize. With a short
            // time pattern of "HH:mm", a shift from 22:00 to 06:00 gives "22:00" and "06:00",
            // showing only the time of day and no date.
            if (m_DateTimeFormat == null)
            {
                CultureInfo culture = CultureInfo.CreateSpecificCulture(ValreNex.Reporting.Common.Localization.GetDisplayRegionSpecifier());
                m_DateTimeFormat = culture.DateTimeFormat.ShortTimePattern;
            }

            return time.ToString(m_DateTimeFormat);
        }

        #endregion

        #endregion
    }
}
