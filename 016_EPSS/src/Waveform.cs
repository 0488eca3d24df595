using System;
using System.Collections.Generic;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// Data holder with no validation; the lists and pairs stay null until assigned.
    /// </summary>
    public class Waveform
    {
        /// <summary>
        /// gets/sets the id of the waveform in it's respective description table
        /// </summary>
        public int WaveformId { get; set; }
        /// <summary>
        /// gets/sets the pairs that represent the waveform, these would be points only given independent sample period
        /// </summary>
        public List<TimestampValuePairWithOffset> Pairs { get; set; }
        /// <summary>
        /// gets/sets the pair with the timestamp and value of the given waveform, if an offset exists it is handled as it's own concept
        /// specific to the given implementation
        /// </summary>
        public TimestampValuePairWithOffset PairWithLowestValue { get; set; }
        /// <summary>
        /// gets/sets the pair with the highest value of the waveform
        /// </summary>
        public TimestampValuePairWithOffset PairWithHighestValue { get; set; }
        public int SourceIdentifier { get; set; }
        /// <summary>
        /// gets/sets the timestamp of the first point of the waveform
        /// </summary>
        public DateTime TimeOfFirstPointUtc { get; set; }
        /// <summary>
        /// gets/sets the number of samples that were calculated for the waveform assuming an accurate period
        /// this is an SDR only value but will exist for backward compatibility for SAG/SWELL waveforms
        /// </summary>
        public int NumberOfSamples { get; set; }
        /// <summary>
        /// gets/sets the frequency calculated at the time the wavefrom took place, this value will be invalid once a longer
        /// time has elapsed or a time span is used that leaves the time of first point + DESIRED_PERIOD + CALCULATARED_PERIOD * NUMBER_OF_SAMPLES beyond
        /// the range of the respective row
        /// </summary>
        public double Frequency { get; set; }
        /// <summary>
        /// gets/sets the sampling time span calculated at the time the waveform or sample took place
        /// </summary>
        public TimeSpan SamplingPeriodTimeSpan { get; set; }
        /// <summary>
        /// gets/sets a value indicating if the waveform is a reference waveform. This is done in case we are not getting the 
        /// reference from the waveform description table id string field and a bool is needed to determine this state, if the
        /// waveform is not a reference waveform it is assumed to be an event waveform
        /// </summary>
        public bool IsReferenceWaveform { get; set; }
        /// <summary>
        /// gets/sets the pair with the timestamp, value, and offset for the recovery portion of the 
        /// ADM Summary/ADM Waveform specific Recovery Time Span
        /// </summary>
        public TimestampValuePairWithOffset RecoveryPair { get; set; }
        /// <summary>
        /// gets/sets the samples associated with the waveform, this is an ADMSummaryView specific property that will
        /// assemble the waveform out of samples only
        /// </summary>
        public List<TimestampValuePairWithOffset> SamplePairs { get; set; }
        /// <summary>
        /// gets/sets a bool value indicating if a drop was encountered, this is ADMSummaryView specific functionality
        /// only needed if a generic approach needs to be used and a series of events published in the future
        /// </summary>
        public Boolean DropFound { get; set; }
        /// <summary>
        /// gets/sets a bool value indicating if a recovery was encounted, this is also an ADMSummaryView specific property
        /// </summary>
        public Boolean RecoveryFound { get; set; }
        /// <summary>
        /// gets/sets the recovery target which is done as a way to future proof the DROP/RECOVERY levels if needed
        /// </summary>
        public Double RecoveryTarget { get; set; }

        /// <summary>
        /// gets the TimeSpan that calculates this difference between the lowest point/depth point
        /// and the recovery point that the waveform recovers at
        /// </summary>
        public virtual TimeSpan RecoveryTimeSpan
        {
            // Returns zero when either pair is missing, or when the recovery offset is not later
            // than the lowest point's offset. Offsets count as 100 ns ticks: lowest 10,000,000 and
            // recovery 35,000,000 give 2.5 seconds.
            get
            {
                // new TimeSpan() is zero, which is the result when either pair is null.
                TimeSpan recoveryTimeSpan = new TimeSpan();
                if (PairWithLowestValue != null && RecoveryPair != null)
                {
                    try
                    {
                        // only a recovery pair after the lowest pair gives a positive time span
                        recoveryTimeSpan = RecoveryPair.Offset > PairWithLowestValue.Offset ? new TimeSpan(RecoveryPair.Offset - PairWithLowestValue.Offset) : new TimeSpan(0);
                    }
                    catch (Exception)
                    {
                        // Any failure yields zero instead of leaving the property getter with an
                        // exception.
                        recoveryTimeSpan = new TimeSpan(0);
                    }
                }

                // The result is never negative, because every path gives either zero or a
                // later-minus-earlier offset.
                return recoveryTimeSpan;
            }
        }
    }
}
