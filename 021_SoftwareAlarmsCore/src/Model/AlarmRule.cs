namespace SoftwareAlarms.Core.Model
{
	using Newtonsoft.Json;
	using SE.IONServices.DataProcessor;
	using System.Linq;

	/// <summary>
	/// The data stored inside of an alarm configuration instance.  Stores configuration data about an active Alarm Rule.
	/// </summary>
	public class AlarmRule : ProcessingRule
	{
		/// <summary>
		/// Assigned to RuleType by the constructor to mark a rule as an alarm rule.
		/// </summary>
		public const string AlarmRuleType = "Alarm Rule";

		public bool CreateOutputMeasurements { get; set; }

		public AlarmRuleSources Sources { get; set; }

		public AlarmRuleMeasurements Measurements { get; set; }

		public AlarmRuleSetPoint SetPoint { get; set; }

		/// <summary>
		/// Creates the nested objects so a new rule never has null Sources, Measurements or
		/// SetPoint. Json.NET calls this constructor first, so properties missing from the JSON
		/// keep these defaults.
		/// </summary>
		public AlarmRule()
		{
			this.RuleType = AlarmRuleType;
			this.Sources = new AlarmRuleSources();
			this.Measurements = new AlarmRuleMeasurements();
			this.SetPoint = new AlarmRuleSetPoint();
			this.CreateOutputMeasurements = false;
		}

		/// <summary>
		/// Serialize the instance to JSON.  This is used when configuring an actual server instance.
		/// </summary>
		/// <returns></returns>
		public string SerializeAlarmRule()
		{
			return JsonConvert.SerializeObject(this);
		}

		/// <summary>
		/// Read the JSON data and turn it into an instance of an AlarmRule instance.
		/// </summary>
		/// <param name="json">The JSON data that represents the AlarmRule instance.</param>
		/// <returns></returns>
		public static AlarmRule DeserializeAlarmRule(string json)
		{
			return JsonConvert.DeserializeObject<AlarmRule>(json);
		}

		/// <summary>
		/// Only the settings listed below are compared. Thresholds, delays, priority, sources,
		/// measurements and other labels are ignored. A null compareTo throws.
		/// </summary>
		public bool IsRuleConfigurationCompatible(AlarmRule compareTo)
		{
			bool result = true;

			// Short-circuits: once a setting differs, the later comparisons are skipped.
			result = result && this.Version == compareTo.Version;
			result = result && this.SetPoint.Mode == compareTo.SetPoint.Mode;
			result = result && this.UpdateDataInputMode == compareTo.UpdateDataInputMode;
			result = result && this.CreateOutputMeasurements == compareTo.CreateOutputMeasurements;
			result = result && this.UpdateDataRollupInterval == compareTo.UpdateDataRollupInterval; 
			result = result && this.SetPoint.AlarmEffectLabel == compareTo.SetPoint.AlarmEffectLabel; 
			result = result && this.SetPoint.PickupEvaluationMode == compareTo.SetPoint.PickupEvaluationMode; 
			result = result && this.SetPoint.RelativeComparisonMethod == compareTo.SetPoint.RelativeComparisonMethod;
			result = result && this.SetPoint.RelativeComparisonRangeInterval == compareTo.SetPoint.RelativeComparisonRangeInterval;
			result = result && this.SetPoint.RelativeComparisonRangeValue == compareTo.SetPoint.RelativeComparisonRangeValue;

			if (result)
			{
				int matchedDimensionCount = 0;
				int compareToDimensionCount = 0; 

				// A null array and an empty array both count as zero, so they compare as equal.
				if (this.SetPoint.RelativeCompareToMatchedDimensions != null && this.SetPoint.RelativeCompareToMatchedDimensions.Length > 0)
				{
					matchedDimensionCount = this.SetPoint.RelativeCompareToMatchedDimensions.Length;
				}
				if (compareTo.SetPoint.RelativeCompareToMatchedDimensions != null && compareTo.SetPoint.RelativeCompareToMatchedDimensions.Length > 0)
				{
					compareToDimensionCount = compareTo.SetPoint.RelativeCompareToMatchedDimensions.Length;
				}

				if (compareToDimensionCount != matchedDimensionCount)
				{
					result = false;
				}
				else if(matchedDimensionCount > 0)
				{
					// Order is ignored and comparison is ordinal. [a,b] against [b,a] matches.
					// Intersect yields distinct values, so [a,a] against [a,b] gives 1, not 2, and
					// fails.
					result = this.SetPoint.RelativeCompareToMatchedDimensions.Intersect(compareTo.SetPoint.RelativeCompareToMatchedDimensions).Count() == matchedDimensionCount;
				}
				
			}
			return result;
		}
	}
}
