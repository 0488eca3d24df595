/*
 * Reuses the fixed set point logic unchanged but reads the pickup and dropout thresholds from each
 * alarm's AlarmDataState on every evaluation, so thresholds follow the data rather than the
 * configuration.
 */
namespace SoftwareAlarms.Core.Evaluation
{
	using SE.IONServices.DataProcessor;
	using SE.IONServices.DataProcessor.EventLog;
	using SoftwareAlarms.Core.Configuration;
	using SoftwareAlarms.Core.Model;
	using ValreNex.IONServices;

	/// <summary>
	/// The ISetPointEvaluator for Relative type SetPointModes.
	/// </summary>
	public class RelativeSetPointEvaluator : FixedSetPointEvaluator
	{
		
		protected override double SetpointPickupComparisonThreshhold(AlarmDataState data)
		{
			return data.RelativeSetpointPickupThreshold;
		}

		protected override double SetpointDropoutComparisonThreshhold(AlarmDataState data)
		{
			return data.RelativeSetpointDropoutThreshold;
		}


	}
}
