namespace SoftwareAlarms.Core.Evaluation
{
	using SoftwareAlarms.Core.Configuration;
	using SoftwareAlarms.Core.Model;
	/// <summary>
	/// Factory Method for creating and initializing the correct instance of an ISetPointEvaluator, based on the swa preference SetPointMode.
	/// </summary>
	public class SetPointEvaluatorFactory
	{
		/// <summary>
		/// Returns null for any mode without a case here, so callers must check the result. A null
		/// config throws. Each call builds a new evaluator bound to the given config.
		/// </summary>
		public static ISetPointEvaluator GetEvaluator(SetPointConfiguration config)
		{
			ISetPointEvaluator eval = null;
			switch (config.Mode)
			{
				case SetPointMode.CommunicationStatus:
					eval = new CommunicationStatusEvaluator().CreateEvaluator(config);
					break;
				case SetPointMode.FixedSetPoint:
					eval = new FixedSetPointEvaluator().CreateEvaluator(config);
					break;
				case SetPointMode.RelativeSetPoint:
					eval = new RelativeSetPointEvaluator().CreateEvaluator(config);
					break;
				case SetPointMode.DigitalSetPoint:
					eval = new DigitalSetPointEvaluator().CreateEvaluator(config);
					break;
			}
			return eval;
		}
	}
}
