using ValreNex.Data;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// Defines the data returned in the Waveform Comparison View Provider.
    /// </summary>
    public class BatteryWaveformComparisonViewSchema : WaveformComparisonViewSchemaBase
    {
        /// <summary>
        /// Matches the Name of BatteryWaveformComparisonViewProvider.
        /// </summary>
        public override string TableName
        {
            get { return "ReportView_EPSS_BatteryWaveformComparison"; }
        }
    }
}
