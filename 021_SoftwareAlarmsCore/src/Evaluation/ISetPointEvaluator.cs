using ValreNex.IONServices;
using SE.IONServices.DataProcessor.EventLog;
using SoftwareAlarms.Core.Configuration;

namespace SoftwareAlarms.Core.Evaluation
{
    /// <summary>
    /// Zero, so an unset or default status reads as Inactive.
    /// </summary>
    public interface ISetPointEvaluator
    {
        /// <summary>
        /// This is an instance method that returns an evaluator for the given configuration, so an
        /// existing evaluator also acts as a factory. The remaining members use the configuration
        /// that evaluator was created with, so the result should be kept rather than reused for a
        /// different configuration.
        /// </summary>
        ISetPointEvaluator CreateEvaluator(SetPointConfiguration alarmConfiguration);

        /// <summary>
        /// When processing a Reading against our Config, look deeper and see if we should be looking at an extrien from the
        /// TimeOfInterest window. For progression: input values will replace existing extreme values.  Dropouts will replace Extremems
        /// All other times, Extreme values will be preserved.  The general rule, they will be no older than 15 minutes, and may be replaced
        /// by a more progressive value (for Dropouts) or new when they get that old
        /// </summary>
        /// <param name="originalExtreme">The current extreme for configuration if any</param>
        /// <param name="newCandidate">The new reading being processed, maybe an extreme</param>
        /// <returns>The Extreme to be used.  Null is possible, meaning that there is no extreme, and could be c#s alternative to N/A</returns>
        Reading EvaluateExtremeComparison(Reading originalExtreme, Reading newCandidate);

        /// <summary>
        /// After syncing with the processed reading determine if alarm should transition into an active state.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="reading">Reading originating from IonData that contains the target data.</param>
        bool EvaluateIsActiveComparison(AlarmDataState data, Reading reading);

        /// <summary>
        /// After syncing with the processed reading determine if alarm should transition out of the active state.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="reading">Reading originating from IonData that contains the target data.</param>
        /// <returns></returns>
        bool EvaluateIsInactiveComparison(AlarmDataState data, Reading reading);

        /// <summary>
        /// Based upon the mode returns the classification for a dropout (handles invert).
        /// </summary>
        /// <returns></returns>
        EventTypeClassification GetDropoutClassification();

        /// <summary>
        /// Based upon the mode returns the classification for a pickup. (handles invert).
        /// </summary>
        /// <returns></returns>
        EventTypeClassification GetPickupClassification();

        /// <summary>
        /// Return a cause string that combines the relation operator name to the operator name.
        /// </summary>
        /// <param name="data">The alarm state data, used to tap into the ActualOperator and evaluate modeLabel.</param>
        /// <param name="reading">The IONData state, used to tap into the actual measurement name.</param>
        /// <returns></returns>
        /// <example>
        /// If the Alarm state's operator is Range and inverted. Then the generated cause will be NotInRange.
        /// If the Alarm state's operator is Range and inverted and mode is relative. Then the generated cause will be NotInRelativeRange.
        /// If the Alarm state's operator is Above and NOT inverted and mode is absolute.
        /// Then the generated cause will be like the example: Voltage AN >= 5.
        /// </example>
        string GetCause(AlarmDataState data, Reading reading);

        /// <summary>
        /// Return a cause value string.
        /// </summary>
        /// <param name="data">The alarm state data.</param>
        /// <param name="reading">The IONData state, used to tap into the actual measurement.</param>
        /// <returns></returns>
        string GetCauseValue(AlarmDataState data, Reading reading);
    }
}
