// Stand-in for SE.IONServices.DataProcessor.DiagnosticFormatter: base of a processor's diagnostic table (columns and one row per state).
using System.Collections.Generic;
using SE.IONServices.DataProcessor.Data;
using SE.IONServices.DataProcessor.Interfaces;

namespace SE.IONServices.DataProcessor
{
    public class DiagnosticFormatter : IDiagnosticFormatter
    {
        public virtual string DisplayName
        {
            get { return "Data Processor"; }
        }

        /// <summary>Columns every processor shows: rule id, schedule and whether the state is closing.</summary>
        public virtual IList<string> GetColumns()
        {
            return new List<string> { "Rule Id", "Schedule Id", "Closing" };
        }

        public virtual IList<string> GetValues(DataState dataState)
        {
            if (dataState == null)
                throw new System.ArgumentNullException(nameof(dataState));

            return new List<string>
            {
                dataState.RuleId ?? string.Empty,
                dataState.Configuration.ScheduleId ?? string.Empty,
                dataState.IsClosing ? "Yes" : "No"
            };
        }
    }
}
