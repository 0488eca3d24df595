/*
 * Evaluates two-state readings against the configured pickup and dropout modes. A disabled source
 * forces the alarm inactive, a Good reading is compared, and any other quality leaves the current
 * IsActive state as it is, in both directions.
 */
namespace SoftwareAlarms.Core.Evaluation
{
	using SE.IONServices.DataProcessor;
	using SE.IONServices.DataProcessor.EventLog;
	using SoftwareAlarms.Core.Configuration;
	using SoftwareAlarms.Core.Model;
	using ValreNex.IONServices;

	/// <summary>
	/// The ISetPointEvaluator for Digital type SetPointModes.
	/// </summary>
	public class DigitalSetPointEvaluator : EvaluatorBase
	{
		/// <summary>
		/// Determines if an alarm is active.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="reading">The reading.</param>
		/// <returns></returns>
		public override bool EvaluateIsActiveComparison(AlarmDataState data, Reading reading)
		{
			// Starting from the current state means a reading that is neither Good nor from a
			// disabled source holds the alarm where it is.
			bool comparison = data.IsActive;

			if (this.SourceDisabled(reading))
			{
				comparison = false;
			}
			else if (reading.Quality == QualityCode.QualityGood)
			{
				SetPointEvaluationMode evalmode = this.AlarmConfiguration.PickupEvaluationMode;
				bool val = reading.ValueAsBool();
				comparison = this.EvaluateComparison(val, evalmode);
			}

			return comparison;
		}

		/// <summary>
		/// Determines if an alarm is inactive.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="reading">The reading.</param>
		/// <returns></returns>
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
				bool val = reading.ValueAsBool();
				// Dropout uses its own mode, so with pickup GreaterThan and dropout Equal, a false
				// value gives active false and inactive true.
				comparison = this.EvaluateComparison(val, evalmode);
			}

			return comparison;
		}

		public override EventTypeClassification GetPickupClassification()
		{
			return EventTypeClassification.SetpointPickup_Digital;
		}

		public override EventTypeClassification GetDropoutClassification()
		{
			return EventTypeClassification.SetpointDropout_Digital;
		}

		private bool EvaluateComparison(bool value, SetPointEvaluationMode evalMode)
		{
			bool comparison = false;
			// Equal inverts the value, so true gives false; every other mode passes the value
			// through unchanged.
			if (evalMode == SetPointEvaluationMode.Equal)
			{
				comparison = !value;
			}
			else
			{
				comparison = value;
			}

			return comparison;
		}
	}
}
