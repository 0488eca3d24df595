using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Framework.Interfaces.CommonDataStructures
{
    /// <summary>
    /// Container that allows us to serialize data series in the context of a graph.
    /// </summary>
    /// <remarks>
    /// DataContractAttribute indicates that this class may be serialized  to a stream 
    /// so that binary data is written to variables of this type to a stream location,
    /// and made available to WCF service parameters.
    /// </remarks>
    [Serializable]
    [DataContract]
    public class LabeledValueSeries
    {
        /// <summary>
        /// DataContractSerializer does not run constructors when deserializing. After a round trip,
        /// Values comes from the payload and is null if the element was absent.
        /// </summary>
        public LabeledValueSeries()
        {
            // Starts empty so a new series can take samples immediately.
            Values = new Collection<LabeledValue>();
        }

        /// <summary>
        /// Gets or sets a human-readable name of the graph series, typically of the form
        /// "TargetName" : "Signal @ Units" (derived from the payload, settings, and dictionary).
        /// </summary>
        [DataMember]
        public string SeriesName { get; set; }

        /// <summary>
        /// Gets or sets the unit name.
        /// </summary>
        [DataMember]
        public string UnitName { get; set; }

        /// <summary>
        /// Gets or sets the start date display string.
        /// </summary>
        [DataMember]
        public string StartDateDisplayString { get; set; }

        /// <summary>
        /// Gets or sets the end date display string.
        /// </summary>
        [DataMember]
        public string EndDateDisplayString { get; set; }

        /// <summary>
        /// Gets or sets the name of the time zone.
        /// </summary>
        /// <value>The name of the time zone.</value>
        [DataMember]
        public string TimeZoneName { get; set; }

        /// <summary>
        /// Gets or sets the series start date/time.
        /// </summary>
        [DataMember]
        public DateTime SeriesStartDate { get; set; }

        /// <summary>
        /// Gets or sets the series end date/time.
        /// </summary>
        [DataMember]
        public DateTime SeriesEndDate { get; set; }

        /// <summary>
        /// Gets or sets the collection of SvcLabeledValue structures (ordinate/abscissa).
        /// </summary>
        [DataMember]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public Collection<LabeledValue> Values { get; set; }
    }
}
