using System;
using System.Runtime.Serialization;

namespace Framework.Interfaces.CommonDataStructures
{
    /// <summary>
    /// Encapsulates the characteristics of a requested combination of device channel + topic
    /// for any time window, that may have attributes that specify window reference, grouping/aggregation.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SeriesRequest
    {
        /// <summary>
        /// A user-specified name indicating the series (other than generating names from derived metadata).
        /// </summary>
        [DataMember]
        public string SeriesName { get; set; }

        /// <summary>
        /// Gets or sets a string containing a formula for deriving the requested device.
        /// </summary>
        [DataMember]
        public string DeviceReference { get; set; }

        /// <summary>
        /// Gets or sets a string containing a formula for determining the type of measurement to retrieve.
        /// </summary>
        [DataMember]
        public string TopicReference { get; set; }

        /// <summary>
        /// Gets or sets the basic formula for determining the window start/end dates and times for the data request.
        /// </summary>
        [DataMember]
        public string DateRangeFormula { get; set; }

        /// <summary>
        /// Gets or sets the user provided/transformed start date.
        /// </summary>
        [DataMember]
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Gets or sets the user provided/transformed tail/end date.
        /// </summary>
        [DataMember]
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Gets or sets a value that will be used to determine how the samples are grouped.
        /// </summary>
        /// <value>The group by.</value>
        [DataMember]
        public Grouping PeriodGrouping { get; set; }

        /// <summary>
        /// Gets or sets a value that determines how the grouped samples are aggregated.
        /// </summary>
        /// <value>The aggregation method.</value>
        [DataMember]
        public AggregationMethod AggregationMethod { get; set; }
    }
}
