using ValreNex.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// A schema for showing TS events timing with its priority level needed and actual. Summary also included
    /// </summary>
	public class ATSDetailViewSchema : TableSchemaBase
	{
        #region Public Const strings

		/// <summary>
        /// automatic transfer switch data source id
		/// </summary>
        public const String ATSID = "ATSID";

        /// <summary>
        /// automatic transfer switch name
        /// </summary>
        public const String ATSName = "ATSName";
		
        /// <summary>
		/// priority level
		/// </summary>
        public const String PriorityLevel = "PriorityLevel";

		/// <summary>
		/// required transfer time
		/// </summary>
        public const String RequiredTransferTime = "RequiredTransferTime";

		/// <summary>
		/// actual transfer time
		/// </summary>
        public const String ActualTransferTime = "ActualTransferTime";

        /// <summary>
        /// in emergency condition
        /// </summary>
        public const String InEmergency = "InEmergency";

        /// <summary>
        /// indicates if this automatic transfer switch was the lead ATS for the view
        /// </summary>
        public const String IsMainATS = "IsMainATS";

        /// <summary>
        /// indicates if the device is a generator. When TRUE, PriorityLevel column will be null
        /// </summary>
        public const String IsGenerator = "IsGenerator";

        /// <summary>
        /// indicates if time to eps available is shown for any included generator
        /// </summary>
        public const String EpsAvailableUsed = "EpsAvailableUsed";

        /// <summary>
        /// indicates if the Lead ATS icon will be displayed for Power Outage section instead of a PASS label.
        /// </summary>
        public const String LeadATSUsed = "LeadATSUsed";

        /// <summary>
        /// indicates if the PASS label will be shown for non Lead ATS devices. (Lead ATS will always shows this icon instead of PASS since it is always a PASS anyway)
        /// </summary>
        public const String ShowPassFail = "ShowPassFail";
        #endregion

        /// <summary>
        /// Fixed table name for this schema; the rows of that table use the column constants above
        /// as their column names.
        /// </summary>
        public override string TableName
        {
            get { return "ReportView_EPSS_ATSDetail"; }
        }

        /// <summary>
        /// One column per constant above, in list order. PriorityLevel is a string column, so it
        /// can hold null for generator rows, as the IsGenerator note describes.
        /// </summary>
        protected override ColumnGenerator[] GetColumnList()
        {
            // Transfer times are doubles, while InEmergency is a TimeSpan, so those values cannot
            // be compared without converting one of them.
            List<ColumnGenerator> columns = new List<ColumnGenerator>
			    {
                    new ColumnGenerator(ATSID, typeof(int)),
                    new StringColumnGenerator(ATSName),
                    new StringColumnGenerator(PriorityLevel),
                    new DoubleColumnGenerator(RequiredTransferTime),
                    new DoubleColumnGenerator(ActualTransferTime),
                    new ColumnGenerator(InEmergency, typeof(TimeSpan)),
                    new ColumnGenerator(IsMainATS, typeof(bool)),
                    new ColumnGenerator(IsGenerator, typeof(bool)),
                    new ColumnGenerator(EpsAvailableUsed, typeof(bool)),
                    new ColumnGenerator(LeadATSUsed, typeof(bool)),
                    new ColumnGenerator(ShowPassFail, typeof(bool))
			    };

            // A new array is built on every call, so callers may change it without affecting later
            // calls.
            return columns.ToArray();
        }
    }
}
