using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Framework.Interfaces.CommonDataStructures
{
    /// <summary>
    /// Container that allows us to serialize collections of data series in the context
    /// of a graph and the users desires.
    /// </summary>
    /// <remarks>
    /// DataContractAttribute indicates that this class may be serialized  to a stream 
    /// so that binary data is written to variables of this type to a stream location,
    /// and made available to WCF service parameters.
    /// </remarks>
    [DataContract]
    public class SeriesCollectionModelView
    {
        public SeriesCollectionModelView()
        {
            // The list starts empty. Deserialization does not run this constructor, so none of
            // these defaults apply there.
            DataSeriesList = new List<LabeledValueSeries>();
            // Creation time is recorded in UTC, not local time.
            DateCreated = DateTime.UtcNow;
            // These are inverted sentinels. A running minimum of start dates and maximum of end
            // dates takes the first real value, e.g. Min(MaxValue, t) is t. If no series
            // contributes, StartDate stays later than EndDate.
            StartDate = DateTime.MaxValue;
            EndDate = DateTime.MinValue;
        }

        /// <summary>
        /// Gets or sets the name of the set of data series.
        /// </summary>
        [DataMember]
        public string Name { get; set; }


        [DataMember]
        public DateTime DateCreated { get; set; }

        /// <summary>
        /// Gets the minimum value of all data series belonging to this collection.
        /// </summary>
        [DataMember]
        public double? Minimum { get; set; }

        /// <summary>
        /// Gets the maximum value of all data series belonging to this collection.
        /// </summary>
        [DataMember]
        public double? Maximum { get; set; }

        /// <summary>
        /// Gets the minimum date/time of all data series belonging to this collection.
        /// </summary>
        [DataMember]
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Gets the maximum date/time of all data series belonging to this collection.
        /// </summary>
        [DataMember]
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Gets or sets the name of the time zone.
        /// </summary>
        [DataMember]
        public string TimeZoneName { get; set; }

        /// <summary>
        /// Gets or sets the collection of SvcDataSeries objects.
        /// </summary>
        [DataMember]
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Must be able to set properties on data contracts.")]
        public List<LabeledValueSeries> DataSeriesList { get; set; }
    }
}
