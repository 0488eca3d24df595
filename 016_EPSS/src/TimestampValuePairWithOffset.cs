using ValreNex.Waveforms;
using System;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// Adds a long Offset to the base timestamp/value pair.
    /// </summary>
    public class TimestampValuePairWithOffset : TimestampValuePair
    {
        /// <summary>
        /// Offset is left at 0 by this constructor.
        /// </summary>
        public TimestampValuePairWithOffset(DateTime timestamp, double value, double rawSampleValueAsDouble) : base(timestamp, value, rawSampleValueAsDouble)
        {
        }

        /// <summary>
        /// Waveform.RecoveryTimeSpan reads the difference between two offsets as TimeSpan ticks.
        /// </summary>
        public TimestampValuePairWithOffset(DateTime timestamp, double value, double rawSampleValueAsDouble, long offset)
            : base(timestamp, value, rawSampleValueAsDouble)
        {
            Offset = offset;
        }

        /// <summary>
        /// this property is specific to when the waveform has been read as an ADMSummaryView and represents reference waveform points from the Expected RMS Voltage
        /// </summary>
        public long Offset { get; set; }
    }
}
