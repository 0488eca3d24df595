/*
 * Holds the rule's measurement pairs and their type; the pair list starts empty.
 */
namespace SoftwareAlarms.Core.Model
{
	using System.Collections.Generic;

	public class AlarmRuleMeasurements
	{
		public IList<AlarmRuleMeasurementPair> MeasurementPairs { get; set; }

		public string MeasurementType { get; set; }
		
		public AlarmRuleMeasurements()
		{
			this.MeasurementPairs = new List<AlarmRuleMeasurementPair>();
		}

		/// <summary>
		/// Collects each pair's output name in list order; a null pair list yields an empty list
		/// rather than null.
		/// </summary>
		public List<string> GetResultMeasurements()
		{
			var result = new List<string>();

			if (this.MeasurementPairs == null)
			{
				return result;
			}

			foreach (var pair in this.MeasurementPairs)
			{
				result.Add(pair.OutputMeasurement);
			}

			return result;
		}
	}
}
