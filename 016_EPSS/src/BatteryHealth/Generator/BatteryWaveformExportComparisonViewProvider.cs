/*
 * Exports, through MEF as IViewProvider, a variant of the battery waveform comparison view
 * provider that reports its own view name and a fixed feature identifier.
 */
namespace JaldeMex.Power.Solutions.EPSS.View.Provider.BatteryHealth.Generator
{
    #region Using Directives

    using System.ComponentModel.Composition;
    using ValreNex.Reporting.View;

    #endregion

    [Export(typeof(IViewProvider))]
    public class BatteryWaveformExportComparisonViewProvider : BatteryWaveformComparisonViewProvider
    {
        #region IEPOViewProvider Members

        public string FeatureId
        {
            get { return "IE7_Gen_BatteryHealth_Export"; }
        }

        /// <summary>
        /// Overrides the base name so this export variant is told apart from the base comparison
        /// view.
        /// </summary>
        public override string Name
        {
            get { return "ReportView_EPSS_BatteryWaveformExportComparison"; }
        }

        #endregion IEPOViewProvider Members
    }
}
