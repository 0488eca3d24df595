/*
 * Supplies an IdNameMap base with the query and column positions for mapping default quantity
 * labels to quantity IDs, through one shared instance.
 */
using PowerMonitoring.LogSubsystem.Pipeline;

namespace AlarmFramework.Processing
{
    public class DefaultQuantityLabelMap : IdNameMap
    {
        public static DefaultQuantityLabelMap Instance { get; } = new DefaultQuantityLabelMap();

        private const string LABEL_NAME_QUERY = "SELECT Label, CAST(QuantityID as INT) FROM dbo.DefaultLabelQuantity ORDER BY PhaseLabelTypeID DESC";

        protected override string NameMapQuery => LABEL_NAME_QUERY;
        /// <summary>
        /// Index 1 is the QuantityID cast to INT; index 0 is Label.
        /// </summary>
        protected override int IdColumnIndex => 1;
        protected override int NameColumnIndex => 0;
    }   
}
