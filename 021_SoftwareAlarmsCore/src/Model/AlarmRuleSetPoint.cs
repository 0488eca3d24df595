namespace SoftwareAlarms.Core.Model
{
	using Framework.Common.Calculation;

	/// <summary>
	/// Set-point settings of an alarm rule. IsRuleConfigurationCompatible compares Mode,
	/// PickupEvaluationMode, AlarmEffectLabel, RelativeComparisonMethod, the range value and
	/// interval, and the matched dimensions. Null and empty dimension arrays count as equal, and
	/// their order is ignored. SetPointEvaluatorFactory handles the CommunicationStatus,
	/// FixedSetPoint, RelativeSetPoint and DigitalSetPoint modes and returns null for any other.
	/// Priority is a byte, so it ranges from 0 to 255.
	/// </summary>
	public class AlarmRuleSetPoint
	{
		/// <summary>
		/// Gets or sets the type of the set point alarm, mode indicates how to evaluate the set point calculations.  "Status" means to only examine the quality and status of the input measurement.  "SetPoint" means that there are thresholds that must be exceeded to put the output into the pickup or dropout states.
		/// </summary>
		/// <value>
		/// The mode.
		/// </value>
		public SetPointMode Mode { get; set; }

		/// <summary>
		/// Gets or sets the set point evaluation mode.
		/// </summary>
		/// <value>
		/// The evaluation mode.
		/// </value>
		public SetPointEvaluationMode PickupEvaluationMode { get; set; }

		/// <summary>
		/// Gets or sets the drop out evaluation mode.
		/// </summary>
		/// <value>
		/// The drop out evaluation mode.
		/// </value>
		public SetPointEvaluationMode DropOutEvaluationMode { get; set; }

		/// <summary>
		/// Gets or sets the name of the alarm effect label that we use to create an output measurement in the IONModes.
		/// </summary>
		/// <value>
		/// The alarm effect label.
		/// </value>
		public string AlarmEffectLabel { get; set; }

		/// <summary>
		/// Gets or sets the alarm active condition label.
		/// </summary>
		/// <value>
		/// The alarm active condition label.
		/// </value>
		public string AlarmActiveConditionLabel { get; set; }

		/// <summary>
		/// Gets or sets the alarm inactive condition label.
		/// </summary>
		/// <value>
		/// The alarm inactive condition label.
		/// </value>
		public string AlarmInactiveConditionLabel { get; set; }

		/// <summary>
		/// Gets or sets the priority.
		/// </summary>
		/// <value>
		/// The priority.
		/// </value>
		public byte Priority { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [extreme log enabled].
		/// </summary>
		/// <value>
		///   <c>true</c> if [extreme log enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool ExtremeLogEnabled { get; set; }

		/// <summary>
		/// Gets or sets the pick up threshhold.
		/// </summary>
		/// <value>
		/// The pick up threshhold.
		/// </value>
		public double PickUpThreshhold { get; set; }

		/// <summary>
		/// Gets or sets the pick up delay seconds.
		/// </summary>
		/// <value>
		/// The pick up delay seconds.
		/// </value>
		public int PickUpDelaySeconds { get; set; }

		/// <summary>
		/// Gets or sets the drop out threshhold.
		/// </summary>
		/// <value>
		/// The drop out threshhold.
		/// </value>
		public double DropOutThreshhold { get; set; }
		
		/// <summary>
		/// Gets or sets the drop out delay seconds.
		/// </summary>
		/// <value>
		/// The drop out delay seconds.
		/// </value>
		public int DropOutDelaySeconds { get; set; }

		/// <summary>
		/// Gets or sets the relative configuration template name.
		/// </summary>
		/// <value>
		/// The relative configuration template.
		/// </value>
		public string RelativeConfigurationTemplate { get; set; }

		/// <summary>
		/// Gets or sets the relative comparison method.  What is the relative aggregation method that this relative set point exceeds.
		/// </summary>
		/// <value>
		/// The relative comparison method.
		/// </value>
		public AggregationType RelativeComparisonMethod { get; set; }

		/// <summary>
		/// Not part of the compatibility comparison, so two rules that differ only here count as
		/// compatible.
		/// </summary>
		public double RelativeComparisonMethodMultiplier { get; set; }

		/// <summary>
		/// Gets or sets the size of the rolling window window_min edge, or window_min_left + window_min_right), which smooths the RelativeComparisonMethod data for use in alarm evaluation. .
		/// </summary>
		/// <value>
		/// The relative comparison range value.
		/// </value>
		public int RelativeComparisonRangeValue { get; set; }

		/// <summary>
		/// Gets or sets the interval of the relative comparison range.
		/// </summary>
		/// <value>
		/// The relative comparison range interval.
		/// </value>
		public RelativeComparisonInterval RelativeComparisonRangeInterval { get; set; }

		/// <summary>
		/// Gets or sets the relative compare to matched dimensions to be used when matching locations IONDataApi DataSet.
		/// </summary>
		/// <value>
		/// The name of the compare to list.
		/// </value>
		public string[] RelativeCompareToMatchedDimensions { get; set; }
	}
}
