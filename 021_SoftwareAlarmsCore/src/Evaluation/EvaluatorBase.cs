/*
 * Shared base for the set point evaluators. CreateEvaluator stores the configuration and returns
 * the same instance, and it must run before any subclass method that reads AlarmConfiguration. The
 * base supplies an extreme comparison that does nothing, a cause built from the input measurement
 * name and the reading value, and the disabled-source test.
 */
namespace SoftwareAlarms.Core.Evaluation
{
	using SE.IONServices.DataProcessor;
	using SE.IONServices.DataProcessor.EventLog;
	using SoftwareAlarms.Core.Configuration;
	using ValreNex.IONServices;

	public abstract class EvaluatorBase : ISetPointEvaluator
	{
		
		protected SetPointConfiguration AlarmConfiguration { get; set; }
		public ISetPointEvaluator CreateEvaluator(SetPointConfiguration alarmConfiguration)
		{
			this.AlarmConfiguration = alarmConfiguration;
			return this;
		}
		
		public abstract bool EvaluateIsActiveComparison(AlarmDataState data, Reading reading);

		public abstract bool EvaluateIsInactiveComparison(AlarmDataState data, Reading reading);

		/// <summary>
		/// By default the first extreme is kept, whatever the candidate is.
		/// </summary>
		public virtual Reading EvaluateExtremeComparison(Reading originalExtreme, Reading newCandidate)
		{
			return originalExtreme;
		}

		public abstract EventTypeClassification GetPickupClassification();

		public abstract EventTypeClassification GetDropoutClassification();

		public virtual string GetCause(AlarmDataState data, Reading reading)
		{
			return data.InputSourceMeasurement.Measurement;
		}

		public virtual string GetCauseValue(AlarmDataState data, Reading reading)
		{
			return reading.ValueAsString(3);
		}

		protected bool SourceDisabled(Reading reading)
		{
			bool result = false;

			// True only for Uncertain quality with a non-null value whose exact runtime type is
			// ErrorCode and whose value is SourceBeingDisabled.
			if (reading.Quality == QualityCode.QualityUncertain && reading.Value != null)
			{
				if (reading.Value.GetType() == typeof(ErrorCode))
				{
					ErrorCode errorCode = (ErrorCode) reading.Value;

					if (errorCode == ErrorCode.SourceBeingDisabled)
					{
						result = true;
					}
				}
			}
			return result;
		}

	}
}
