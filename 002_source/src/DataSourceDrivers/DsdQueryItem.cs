using System;
using System.Runtime.Serialization;
using Framework.Interfaces.CommonDataStructures;

namespace Framework.Interfaces.DataSourceDrivers
{
    /// <summary>
    /// A data structure that represents the criterea as to what needs to be queried.  This object is used for both real time queries and historical queries
    /// in that the Data Source Driver can reuse this object and send it back to the DSB.  The NextPoint and PreviousPoint flags are used when a Trend History Control 
    /// needs to interpolate data and needs previous and next context points to perform the interpolation.  The DSD deals with the StartDate and EndDate narrowing its
    /// query so that its returning to the DSB what was requested.
    /// </summary>
    [DataContract(Namespace = "http://application-modules.com/power/services/2012/01/DataSourceDrivers")]
    [Serializable]
    public class DsdQueryItem
    {
        #region Constructor

        /// <summary>
        /// Instantiates a <see cref="DsdQueryItem"/> object which is a data structure that will serve as part of the communcation between
        /// the DSB and the DSD so that the DSB can tell the DSD what needs to be queried.
        /// </summary>
        /// <param name="dataSourceId">The data source id.</param>
        /// <param name="deviceId">The device id.</param>
        /// <param name="logicalDeviceId">The logical device id.</param>
        /// <param name="topicId">The topic id.</param>
        /// <param name="streamId">The stream id.</param>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        public DsdQueryItem(int dataSourceId, long deviceId, long logicalDeviceId, long topicId, long streamId, Timestamp startDate, Timestamp endDate)
        {
            // Arguments are stored without checks, so nothing enforces that startDate is not after
            // endDate. Both context-point flags start false and can only be set afterwards through
            // their public setters.
            DataSourceId = dataSourceId;
            StartDate = startDate;
            EndDate = endDate;
            DeviceId = deviceId;
            LogicalDeviceId = logicalDeviceId;
            TopicId = topicId;
            StreamId = streamId;
            IncludePreviousContextPoint = false;
            IncludeNextContextPoint = false;
        }

        /// <summary>
        /// Instantiates a <see cref="DsdQueryItem"/> object which is a data structure that will serve as part of the communcation between
        /// the DSB and the DSD so that the DSB can tell the DSD what needs to be queried.
        /// </summary>
        /// <param name="dsdQueryItem">The DSD query item.</param>
        /// <exception cref="ArgumentNullException">dsdQueryItem is a null reference.</exception>
        public DsdQueryItem(DsdQueryItem dsdQueryItem)
        {
            // Rejects null before any property of the source is read.
            if (dsdQueryItem == null)
                throw new ArgumentNullException("dsdQueryItem");

            // Copies every stored property, flags and dates included, so the copy equals the
            // source. A property added later must be copied here as well, or copies will stop
            // comparing equal.
            DataSourceId = dsdQueryItem.DataSourceId;
            StartDate = dsdQueryItem.StartDate;
            EndDate = dsdQueryItem.EndDate;
            DeviceId = dsdQueryItem.DeviceId;
            LogicalDeviceId = dsdQueryItem.LogicalDeviceId;
            TopicId = dsdQueryItem.TopicId;
            StreamId = dsdQueryItem.StreamId;
            IncludeNextContextPoint = dsdQueryItem.IncludeNextContextPoint;
            IncludePreviousContextPoint = dsdQueryItem.IncludePreviousContextPoint;
        }

        /// <summary>
        /// Creates a deep copy of data being pointed to by this instance.
        /// </summary>
        /// <returns></returns>
        public DsdQueryItem CreateCopy()
        {
            // Returns a separate instance that is equal to this one. Setting dates or flags on the
            // copy leaves this instance unchanged.
            return new DsdQueryItem(this);
        }

        #endregion
        
        #region Equality and Hashing

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // A null argument is unequal. as then turns any other type into null, which is also
            // unequal.
            if (obj == null)
                return false;

            var other = obj as DsdQueryItem;
            if (other == null)
                return false;

            return Equals(other);
        }

        /// <summary>
        /// Determines whether the specified <see cref="DsdQueryItem"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="DsdQueryItem"/> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="DsdQueryItem"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(DsdQueryItem other)
        {
            if (other == null)
                return false;

            // All nine properties take part, including the settable dates and context flags. Two
            // items for the same stream with different time ranges are therefore not equal.
            return DataSourceId == other.DataSourceId
                   && StartDate == other.StartDate
                   && EndDate == other.EndDate
                   && DeviceId == other.DeviceId
                   && LogicalDeviceId == other.LogicalDeviceId
                   && TopicId == other.TopicId
                   && StreamId == other.StreamId
                   && IncludePreviousContextPoint == other.IncludePreviousContextPoint
                   && IncludeNextContextPoint == other.IncludeNextContextPoint;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // Unchecked so the multiply-and-add chain wraps instead of throwing under checked
            // arithmetic.
            unchecked
            {
                // Only the five identifiers feed the hash. StartDate, EndDate and both flags, the
                // members with public setters, are left out. Changing them on an item inside a
                // hashed collection therefore does not alter its hash, and items differing only in
                // those members share a hash. Example: DataSourceId 1 gives 17 * 23 + 1 = 392
                // before the device id is mixed in.
                int hash = 17;
                hash = hash * 23 + DataSourceId;
                hash = hash * 23 + DeviceId.GetHashCode();
                hash = hash * 23 + LogicalDeviceId.GetHashCode();
                hash = hash * 23 + TopicId.GetHashCode();
                hash = hash * 23 + StreamId.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="leftHandSide">The left hand side.</param>
        /// <param name="rightHandSide">The right hand side.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator==(DsdQueryItem leftHandSide, DsdQueryItem rightHandSide)
        {
            if (ReferenceEquals(leftHandSide, rightHandSide))
                return true;

            // Casting to object makes these plain reference tests and keeps them from calling this
            // operator again.
            if (((object)leftHandSide == null) || ((object)rightHandSide == null))
                return false;

            return leftHandSide.Equals(rightHandSide);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="leftHandSide">The left hand side.</param>
        /// <param name="rightHandSide">The right hand side.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator!=(DsdQueryItem leftHandSide, DsdQueryItem rightHandSide)
        {
            // Defined through == so null handling stays in one place.
            return !(leftHandSide == rightHandSide);
        }

        #endregion

        #region Public Interface

        /// <summary>
        /// Gets a value indicating the historical query.
        /// </summary>
        /// <param name="dataSourceId">The data source id.</param>
        /// <param name="deviceId">The device id.</param>
        /// <param name="logicalDeviceId">The logical device id.</param>
        /// <param name="topicId">The topic id.</param>
        /// <param name="streamId">The stream id.</param>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        /// <returns>
        /// The historical query.
        /// </returns>
        public static DsdQueryItem CreateHistoricalQuery(int dataSourceId, long deviceId, long logicalDeviceId, long topicId, long streamId, Timestamp startDate, Timestamp endDate)
        {
            // Same as calling the constructor directly; the context-point flags stay false.
            return new DsdQueryItem(dataSourceId, deviceId, logicalDeviceId, topicId, streamId, startDate, endDate);
        }

        /// <summary>
        /// Gets a value indicating the real time query.
        /// </summary>
        /// <param name="dataSourceId">The data source id.</param>
        /// <param name="deviceId">The device id.</param>
        /// <param name="logicalDeviceId">The logical device id.</param>
        /// <param name="topicId">The topic id.</param>
        /// <param name="streamId">The stream id.</param>
        /// <returns>
        /// The real time query.
        /// </returns>
        public static DsdQueryItem CreateRealTimeQuery(int dataSourceId, long deviceId, long logicalDeviceId, long topicId, long streamId)
        {
            // A real-time item has no time range: both dates are Timestamp.MaxValue. Since Equals
            // compares dates, it equals a historical item with the same identifiers only when that
            // item's dates are both MaxValue too.
            return new DsdQueryItem(dataSourceId, deviceId, logicalDeviceId, topicId, streamId, Timestamp.MaxValue, Timestamp.MaxValue);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the start date.
        /// </summary>
        /// <value>
        /// The start date.
        /// </value>
        [DataMember(Name = "StartDate", Order = 0)]
        public Timestamp StartDate { get; set; }

        /// <summary>
        /// Gets or sets the end date.
        /// </summary>
        /// <value>
        /// The end date.
        /// </value>
        [DataMember(Name = "EndDate", Order = 0)]
        public Timestamp EndDate { get; set; }

        /// <summary>
        /// Gets the data source id.
        /// </summary>
        /// <value>
        /// The data source id.
        /// </value>
        [DataMember(Name = "DataSourceId", Order = 0)]
        public int DataSourceId { get; private set; }

        /// <summary>
        /// Gets the device id.
        /// </summary>
        /// <value>
        /// The device id.
        /// </value>
        [DataMember(Name = "DeviceId", Order = 0)]
        public long DeviceId { get; private set; }

        /// <summary>
        /// Gets the logical device id.
        /// </summary>
        /// <value>
        /// The logical device id.
        /// </value>
        [DataMember(Name = "LogicalDeviceId", Order = 0)]
        public long LogicalDeviceId { get; private set; }

        /// <summary>
        /// Gets the topic id.
        /// </summary>
        /// <value>
        /// The topic id.
        /// </value>
        [DataMember(Name = "TopicId", Order = 0)]
        public long TopicId { get; private set; }

        /// <summary>
        /// Gets the stream id.
        /// </summary>
        /// <value>
        /// The stream id.
        /// </value>
        [DataMember(Name = "StreamId", Order = 0)]
        public long StreamId { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether [include previous context point].
        /// </summary>
        /// <value>
        /// <c>true</c> if [include previous context point]; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "IncludePreviousContextPoint", Order = 0)]
        public bool IncludePreviousContextPoint { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [include next context point].
        /// </summary>
        /// <value>
        /// <c>true</c> if [include next context point]; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "IncludeNextContextPoint", Order = 0)]
        public bool IncludeNextContextPoint { get; set; }

        #endregion
    }
}
