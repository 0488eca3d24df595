/*
 * Names the schema table with the same string the UPS battery waveform provider uses as its view
 * name.
 */
using ViewResources = JaldeMex.Power.Solutions.EPSS.View.Provider.Resources.EPSSViewProviderResources;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
   public class UpsBatteryWaveformViewSchema : WaveformViewSchemaBase
   {
      public override string TableName { get { return "ReportView_EPSS_UpsBatteryWaveform"; } }
   }
}
