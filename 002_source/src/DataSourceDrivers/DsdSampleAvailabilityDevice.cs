using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Framework.Interfaces.CommonDataStructures;

namespace Framework.Interfaces.DataSourceDrivers
{
    /// <summary>
    /// Represents a structure in which sample availability information can be passed from a generic client to a Data Source Driver.
    /// There is no real contract for how this information is to be interpreted.  We assume that the information that goes into this structure is valid and
    /// that it already subscribes to the rules of the block.  For example, if you request the StartDate and the EndDate, the Data Source Driver
    /// can assume that the EndDate is greater than or equal to StartDate.
    /// </summary>
    [DataContract(Namespace = "http://application-modules.com/power/services/2012/01/DataSourceDrivers")]
    [Serializable]
    public class DsdSampleAvailabilityDevice
    {
        /// <summary>
        /// Instantiantes a DsdSampleAvailabilityDevice.
        /// </summary>
        public DsdSampleAvailabilityDevice()
        {
            // Created here, but the public setter lets a caller replace the map, including with
            // null.
            Topics = new Dictionary<long, DsdSampleAvailabilityTimeSpan>();
        }

        /// <summary>
        /// Adds the topic.
        /// </summary>
        /// <param name="standardTopicId">The standard topic id.</param>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        public void AddTopic(long standardTopicId, Timestamp startDate, Timestamp endDate)
        {
            // Defaults to overwriting an existing span.
            AddTopic(standardTopicId, startDate, endDate, true);
        }

        /// <summary>
        /// Adds the topic.
        /// </summary>
        /// <param name="standardTopicId">The standard topic id.</param>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        /// <param name="replaceIfExists">if set to <c>true</c>, then if the topic already exists, then overwrite it with the startDate and endDate information being passed in.  Otherwise, find the min start date, max end date that it needs to be and then write it.</param>
        public void AddTopic(long standardTopicId, Timestamp startDate, Timestamp endDate, bool replaceIfExists)
        {
            DsdSampleAvailabilityTimeSpan dsdSampleAvailabilityTimeSpan;
            // Only an existing topic can be widened. A new topic is stored with the given dates as
            // they are, with no check that start precedes end.
            if (Topics.TryGetValue(standardTopicId, out dsdSampleAvailabilityTimeSpan))
            {
                // When replaceIfExists is true the old span is dropped, even if it was wider than
                // the new one.
                if (!replaceIfExists)
                {
                    // need to find the min and max dates to ensure that this incoming data does not reduce the size of a time span that already exists
                    startDate = Timestamp.Min(dsdSampleAvailabilityTimeSpan.StartDate, startDate);
                    // The result covers both spans and any gap between them, so 1..2 merged with
                    // 5..6 gives 1..6.
                    endDate = Timestamp.Max(dsdSampleAvailabilityTimeSpan.EndDate, endDate);
                }

                // replace current value with startDate and endDate OR with the startDate and endDate that has been calculated to obey the correct min and max dates
                Topics[standardTopicId] = new DsdSampleAvailabilityTimeSpan(startDate, endDate);
            }
            else
            {
                // because there is no record of the standardTopicId, we need to add it with the start and stop dates.
                Topics.Add(standardTopicId, new DsdSampleAvailabilityTimeSpan(startDate, endDate));
            }
        }

        /// <summary>
        /// Any topics that this Data Source Device has that Power can report on.
        /// </summary>
        [DataMember]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public Dictionary<long, DsdSampleAvailabilityTimeSpan> Topics { get; set; }
    }
}
