/*
 * Holds one input measurement name together with its output measurement name.
 */
namespace SoftwareAlarms.Core.Model
{
	public class AlarmRuleMeasurementPair
	{
		public string InputMeasurement { get; set; }

		public string OutputMeasurement { get; set; }

		public AlarmRuleMeasurementPair()
		{
			
		}

	}
}
