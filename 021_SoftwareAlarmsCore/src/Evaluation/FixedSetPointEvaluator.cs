/*
 * Compares numeric readings with pickup and dropout thresholds taken from the configuration
 * through two virtual hooks, which RelativeSetPointEvaluator replaces with per-state values. The
 * active and inactive checks share one comparison routine: a disabled source forces inactive, a
 * Good reading is compared, and other qualities keep the current state. EvaluateExtremeComparison
 * picks the more severe of two readings in the direction of the pickup mode, and the
 * classification methods map the modes to high-limit or low-limit events.
 */
namespace SoftwareAlarms.Core.Evaluation
{
	using SE.IONServices.DataProcessor;
	using SE.IONServices.DataProcessor.EventLog;
	using SoftwareAlarms.Core.Configuration;
	using SoftwareAlarms.Core.Model;
	using ValreNex.IONServices;

	/// <summary>
	/// The ISetPointEvaluator for Fixed type SetPointModes.
	/// </summary>
	public class FixedSetPointEvaluator : EvaluatorBase
	{
		
		/// <summary>
		/// Virtual so that a subclass can supply the threshold from the alarm's state instead of
		/// the fixed configured value.
		/// </summary>
		protected virtual double SetpointPickupComparisonThreshhold(AlarmDataState data)
		{
			return this.AlarmConfiguration.PickUpThreshhold;
		}

		protected virtual double SetpointDropoutComparisonThreshhold(AlarmDataState data)
		{
			return this.AlarmConfiguration.DropOutThreshhold;
		}

		public override Reading EvaluateExtremeComparison(Reading originalExtreme, Reading newCandidate)
		{
			// Returns null if either input is null or if neither has Good quality; if only one is
			// Good, that one wins without comparing values.
			if (originalExtreme == null || newCandidate == null)
			{
				return null;
			}

			if (originalExtreme.Quality != QualityCode.QualityGood && newCandidate.Quality != QualityCode.QualityGood)
			{
				return null;
			}

			if (originalExtreme.Quality == QualityCode.QualityGood && newCandidate.Quality != QualityCode.QualityGood)
			{
				return originalExtreme;
			}

			if (originalExtreme.Quality != QualityCode.QualityGood && newCandidate.Quality == QualityCode.QualityGood)
			{
				return newCandidate;
			}

			double originalExtremeValue = originalExtreme.ValueAsDouble();
			double newCandidateValue = newCandidate.ValueAsDouble();

			// Among Good readings, a NaN value loses to a number; when both are NaN the original
			// is kept.
			if (double.IsNaN(originalExtremeValue) && double.IsNaN(newCandidateValue))
			{
				return originalExtreme;
			}

			if (!double.IsNaN(originalExtremeValue) && double.IsNaN(newCandidateValue))
			{
				return originalExtreme;
			}

			if (double.IsNaN(originalExtremeValue) && !double.IsNaN(newCandidateValue))
			{
				return newCandidate;
			}

			Reading result = originalExtreme;

			// Ties go to the candidate for the OrEqual modes and to the original for the strict
			// ones. For example, GreaterThan with 10 held and 12 new returns 12, while 10 and 10
			// keeps the original. Any other pickup mode keeps the original.
			if (AlarmConfiguration.PickupEvaluationMode == SetPointEvaluationMode.GreaterThanOrEqual)
			{
				result = newCandidateValue >= originalExtremeValue ? newCandidate : originalExtreme;
			}
			else if(AlarmConfiguration.PickupEvaluationMode == SetPointEvaluationMode.GreaterThan)
			{
				result = newCandidateValue > originalExtremeValue ? newCandidate : originalExtreme;
			}
			else if (AlarmConfiguration.PickupEvaluationMode == SetPointEvaluationMode.LesserThan)
			{
				result = newCandidateValue < originalExtremeValue ? newCandidate : originalExtreme;
			}
			else if (AlarmConfiguration.PickupEvaluationMode == SetPointEvaluationMode.LesserThanOrEqual)
			{
				result = newCandidateValue <= originalExtremeValue ? newCandidate : originalExtreme;
			}
			return result;
		}

		public override bool EvaluateIsActiveComparison(AlarmDataState data, Reading reading)
		{
			bool comparison = data.IsActive;

			if (this.SourceDisabled(reading))
			{
				comparison = false;
			}
			else if (reading.Quality == QualityCode.QualityGood)
			{
				SetPointEvaluationMode evalmode = this.AlarmConfiguration.PickupEvaluationMode;
				double value = this.SetpointPickupComparisonThreshhold(data);
				double val = reading.ValueAsDouble();
				comparison = this.EvaluateComparison(value, evalmode, val);
			}

			return comparison;
		}

		public override bool EvaluateIsInactiveComparison(AlarmDataState data, Reading reading)
		{
			bool comparison = !data.IsActive;

			if (this.SourceDisabled(reading))
			{
				comparison = true;
			}
			else if (reading.Quality == QualityCode.QualityGood)
			{
				SetPointEvaluationMode evalmode = this.AlarmConfiguration.DropoutEvaluationMode;
				double value = this.SetpointDropoutComparisonThreshhold(data);
				double val = reading.ValueAsDouble();
				comparison = this.EvaluateComparison(value, evalmode, val);
			}

			return comparison;
		}

		private bool EvaluateComparison(double threshhold, SetPointEvaluationMode evalMode, double value)
		{
			bool comparison = false;
			// A NaN value, or a mode not listed below, yields false, which for the dropout check
			// means not inactive. Example: GreaterThan with threshold 100 and value 105 gives
			// true.
			if (double.IsNaN(value))
			{
				return comparison;
			}
			if (evalMode == SetPointEvaluationMode.GreaterThanOrEqual)
			{
				comparison = value >= threshhold;
			}
			else if (evalMode == SetPointEvaluationMode.GreaterThan)
			{
				comparison = value > threshhold;
			}
			else if (evalMode == SetPointEvaluationMode.LesserThan)
			{
				comparison = value < threshhold;
			}
			else if (evalMode == SetPointEvaluationMode.LesserThanOrEqual)
			{
				comparison = value <= threshhold;
			}
			return comparison;
		}

		public override EventTypeClassification GetPickupClassification()
		{
			if (this.AlarmConfiguration.PickupEvaluationMode == SetPointEvaluationMode.GreaterThan ||
				this.AlarmConfiguration.PickupEvaluationMode == SetPointEvaluationMode.GreaterThanOrEqual)
			{
				return EventTypeClassification.SetpointPickup_ExceedsHighLimit;
			}
			return EventTypeClassification.SetpointPickup_ExceedsLowLimit;
		}

		public override EventTypeClassification GetDropoutClassification()
		{
			// A dropout in a lesser-than mode is classed as a high-limit event; any other dropout
			// mode, Equal included, is classed as low limit.
			if (this.AlarmConfiguration.DropoutEvaluationMode == SetPointEvaluationMode.LesserThan ||
				this.AlarmConfiguration.DropoutEvaluationMode == SetPointEvaluationMode.LesserThanOrEqual)
			{
				return EventTypeClassification.SetpointDropout_ExceedsHighLimit;
			}
			return EventTypeClassification.SetpointDropout_ExceedsLowLimit;
		}
	}
}
