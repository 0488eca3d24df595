/*
 * Decides alarm pickup and dropout from a reading's quality and status codes alone, never from its
 * value, so no threshold from the configuration is used. Cause and cause value are fixed text
 * instead of the measurement name and value that the base class supplies.
 */
namespace SoftwareAlarms.Core.Evaluation
{
	using SE.IONServices.DataProcessor.EventLog;
	using SoftwareAlarms.Core.Configuration;
	using ValreNex.IONServices;


	public class CommunicationStatusEvaluator : EvaluatorBase
	{
		public override bool EvaluateIsActiveComparison(AlarmDataState data, Reading reading)
		{
			bool comparison = false;
			// Bad quality, or a raw quality of -1, carries no new information, so the alarm keeps
			// whatever IsActive state it already has.
			if(reading.Quality == QualityCode.QualityBad || (int) reading.Quality == -1)
			{
				comparison = data.IsActive;
			}
			else if(reading.Quality == QualityCode.QualityUncertain)
			{
				// Uncertain quality counts as active unless the value is exactly an ErrorCode
				// equal to SourceBeingDisabled.
				if(reading.Value.GetType() == typeof(ErrorCode))
				{
					ErrorCode e = (ErrorCode)reading.Value;
					if(e == ErrorCode.SourceBeingDisabled)
					{
						comparison = false;
					}
					else
					{
						comparison = true;
					}
				}
				else
				{
					comparison = true;
				}
			}
			else
			{
				switch(reading.Status)
				{
					case StatusCode.Bypassed:
					case StatusCode.BypassedNonZero:
						comparison = data.IsActive;
						break;
					case StatusCode.AnyMaintenance:
					case StatusCode.Blocked:
						comparison = true;
						break;
					case StatusCode.GoodNonSpecific:
						// GoodNonSpecific is active only when quality is not Good, so a Good
						// reading with this status gives false.
						comparison = reading.Quality != QualityCode.QualityGood;
						break;
					case StatusCode.NA:
					default:
						comparison = true;
						break;
				}
			}

			return comparison;
		}

		public override bool EvaluateIsInactiveComparison(AlarmDataState data, Reading reading)
		{
			// && binds before ||, so this reads as (Good quality and a status at or below zero) or
			// a disabled source.
			return reading.Quality == QualityCode.QualityGood && (int) reading.Status <= 0 || SourceDisabled(reading);
		}

		public override EventTypeClassification GetPickupClassification()
		{
			return EventTypeClassification.SetpointPickup_Status;
		}

		public override EventTypeClassification GetDropoutClassification()
		{
			return EventTypeClassification.SetpointDropout_Status;
		}

		public override string GetCause(AlarmDataState data, Reading reading)
		{
			return "Not Available";
		}

		public override string GetCauseValue(AlarmDataState data, Reading reading)
		{
			return "Not Available";
		}
	}
}
