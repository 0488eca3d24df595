using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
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
    public class DsdSampleAvailability
    {
        /// <summary>
        /// Instantiate a DsdSampleAvailability.
        /// </summary>
        public DsdSampleAvailability()
        {
            // Keyed by standard device id; each device holds its own topic map.
            Devices = new Dictionary<long, DsdSampleAvailabilityDevice>();
        }

        /// <summary>
        /// Adds the sample availability.
        /// </summary>
        /// <param name="standardDeviceId">The standard device id.</param>
        /// <param name="standardTopicId">The standard topic id.</param>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        public void AddSampleAvailability(long standardDeviceId, long standardTopicId, Timestamp startDate, Timestamp endDate)
        {
            // Defaults to replacing any existing span for the device and topic pair.
            AddSampleAvailability(standardDeviceId, standardTopicId, startDate, endDate, true);
        }

        /// <summary>
        /// Adds the sample availability.
        /// </summary>
        /// <param name="standardDeviceId">The standard device id.</param>
        /// <param name="standardTopicId">The standard topic id.</param>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        /// <param name="replaceIfExists">if set to <c>true</c>, then if the device and the topic pair already exists, then overwrite it with the startDate and endDate information being passed in.  Otherwise, find the min start date, max end date that it needs to be and then write it.</param>
        public void AddSampleAvailability(long standardDeviceId, long standardTopicId, Timestamp startDate, Timestamp endDate, bool replaceIfExists)
        {
            DsdSampleAvailabilityDevice dsdSampleAvailabilityDevice;
            // A device entry is created only together with its first topic, so this path never
            // leaves a device with an empty topic map.
            if (!Devices.TryGetValue(standardDeviceId, out dsdSampleAvailabilityDevice))
            {
                // no device exists, so go ahead and add it.
                var newDevice = new DsdSampleAvailabilityDevice();
                newDevice.AddTopic(standardTopicId, startDate, endDate, replaceIfExists);
                Devices.Add(standardDeviceId, newDevice);
            }
            else
            {
                // add the topic to the device
                Devices[standardDeviceId].AddTopic(standardTopicId, startDate, endDate, replaceIfExists);
            }
        }

        /// <summary>
        /// Merges the specified data to this DsdSampleAvailability.
        /// </summary>
        /// <param name="dataToMerge">The DsdSampleAvailability to merge.</param>
        public void Merge(DsdSampleAvailability dataToMerge)
        {
            // Null is rejected. An empty source leaves this instance unchanged.
            if (dataToMerge == null)
                throw new ArgumentNullException("dataToMerge");

            foreach (var deviceId in dataToMerge.Devices.Keys)
            {
                foreach (var topicId in dataToMerge.Devices[deviceId].Topics.Keys)
                {
                    var startDate = dataToMerge.Devices[deviceId].Topics[topicId].StartDate;
                    var endDate = dataToMerge.Devices[deviceId].Topics[topicId].EndDate;
                    // Passing false makes spans widen instead of being overwritten: an existing
                    // 10..20 merged with 15..30 becomes 10..30. Pairs missing here are added as
                    // they are.
                    AddSampleAvailability(deviceId, topicId, startDate, endDate, false);
                }
            }
        }

        /// <summary>
        /// Converts to a table structure.
        /// </summary>
        /// <returns></returns>
        public DataTable ToTable()
        {
            var schema = new DataTable();
            DataTable returnValue;
            try
            {
                schema.TableName = "SampleAvailabilityTable";
                // The locale is fixed so the table does not take the current thread's culture.
                schema.Locale = new CultureInfo("en-us");
                schema.Columns.Add("Device_ID", typeof(long));
                schema.Columns.Add("Topic_ID", typeof(long));
                // Dates are stored as UtcTicks longs, not Timestamp values, so readers get raw
                // tick counts.
                schema.Columns.Add("StartDate", typeof(long));
                schema.Columns.Add("EndDate", typeof(long));

                foreach (var deviceId in Devices.Keys)
                {
                    foreach (var topicId in Devices[deviceId].Topics.Keys)
                    {
                        // There is one row per device and topic pair. A device without topics adds
                        // no rows.
                        schema.Rows.Add(
                            new object[]
                            {
                                deviceId, topicId, Devices[deviceId].Topics[topicId].StartDate.UtcTicks, Devices[deviceId].Topics[topicId].EndDate.UtcTicks
                            });
                    }
                }

                returnValue = schema;
                // Clearing the local hands the table over to the caller. The finally block then
                // disposes it only when an exception stopped the build.
                schema = null;
            }
            finally
            {
                if (schema != null)
                    schema.Dispose();
            }

            // The caller takes ownership of the returned table.
            return returnValue;
        }

        /// <summary>
        /// Devices that the Data Source Driver can potentially respond to.
        /// </summary>
        [DataMember(Name = "Devices", Order = 0)]
        public Dictionary<long, DsdSampleAvailabilityDevice> Devices { get; private set; }
    }
}
