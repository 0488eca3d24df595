using System;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// A class that contains information about whether or not a given sequence of the test time ran correctly.
    /// </summary>
    class StageResult
    {
        #region Members

        /// <summary>
        /// Start times default to DateTime.MaxValue and stop times to DateTime.MinValue. Until they
        /// are set, a stage's start is later than its stop.
        /// </summary>
        private DateTime m_StartTimeLocal = DateTime.MaxValue;
        private DateTime m_StopTimeLocal = DateTime.MinValue;
        private DateTime m_StartTimeUTC = DateTime.MaxValue;
        private DateTime m_StopTimeUTC = DateTime.MinValue;
        private double m_ThresholdNominal;
        private double m_ThresholdPercentage;
        private TimeSpan m_RequiredRunDuration;
        private int m_SequenceNumber;
        /// <summary>
        /// Pass and LCLFound stay false unless set explicitly.
        /// </summary>
        private bool m_Pass;
        private bool m_LCLFound;

        #endregion        

        #region Properties

        /// <summary>
        /// The start time of this stage (sequence number).
        /// </summary>
        public DateTime StartTimeLocal
        {
            get { return m_StartTimeLocal; }
            set { m_StartTimeLocal = value; }
        }

        /// <summary>
        /// The stop time of this stage (sequence number).
        /// </summary>
        public DateTime StopTimeLocal
        {
            get { return m_StopTimeLocal; }
            set { m_StopTimeLocal = value; }
        }

        /// <summary>
        /// The start time of this stage (sequence number).
        /// </summary>
        public DateTime StartTimeUTC
        {
            get { return m_StartTimeUTC; }
            set { m_StartTimeUTC = value; }
        }

        /// <summary>
        /// The stop time of this stage (sequence number).
        /// </summary>
        public DateTime StopTimeUTC
        {
            get { return m_StopTimeUTC; }
            set { m_StopTimeUTC = value; }
        }

        /// <summary>
        /// The flag that determines if the test ran to completion.
        /// </summary>
        public bool Pass
        {
            get { return m_Pass; }
            set { m_Pass = value; }
        }
        
        /// <summary>
        /// The flag that determines if we found an LCL for this test.
        /// </summary>
        public bool LCLFound
        {
            get { return m_LCLFound; }
            set { m_LCLFound = value; }
        }

        /// <summary>
        /// The sequence number.
        /// </summary>
        public int SequenceNumber
        {
            get { return m_SequenceNumber; }
            set { m_SequenceNumber = value; }
        }

        /// <summary>
        /// The nominal threshold (kw, amperes, etc)
        /// </summary>
        public double ThresholdNominal
        {
            get { return m_ThresholdNominal; }
            set { m_ThresholdNominal = value; }
        }

        /// <summary>
        /// The percentage threshold.
        /// </summary>
        public double ThresholdPercentage
        {
            get { return m_ThresholdPercentage; }
            set { m_ThresholdPercentage = value; }
        }

        /// <summary>
        /// The thresholdRating
        /// </summary>
        public double ThresholdRating
        {
            get
            {
                // The percentage is in whole percent. For example, a nominal value of 500 and a
                // percentage of 80 give a rating of 500 * 0.8 = 400. A percentage of 0 gives 0.
                return this.ThresholdNominal * ((double)m_ThresholdPercentage / 100d);
            }
        }

        /// <summary>
        /// The required run duration (hours, minutes, etc)
        /// </summary>
        public TimeSpan RequiredRunDuration
        {
            get { return m_RequiredRunDuration; }
            set { m_RequiredRunDuration = value; }
        }

        #endregion
    }
}
