/*
 * Supplies the battery waveform view table name over the shared waveform columns.
 */
namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
	public class BatteryWaveformViewSchema : WaveformViewSchemaBase
	{
		public override string TableName
		{
			get { return "ReportView_EPSS_BatteryWaveform"; }
		}
	}
}
