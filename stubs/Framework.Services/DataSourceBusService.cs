// Stands in for the product's data source bus service (IDataSourceBus), which is not in this tree: it serves the series,
// logical devices and sample availability that the test or example gives it.
namespace Framework.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Framework.Interfaces.CommonDataStructures;
    using Framework.Interfaces.DataSourceBus;
    using Framework.Interfaces.DataSourceDrivers;
    using Framework.Interfaces.UnitConversion;

    /// <summary>
    /// The data source bus operations that Framework.Common calls, answered from <see cref="Data"/>,
    /// <see cref="LogicalDevices"/> and <see cref="SampleAvailability"/>.
    /// </summary>
    public class DataSourceBusService : IDataSourceBus
    {
        public DataSourceBusService()
        {
            Data = new TransportDataObject();
            LogicalDevices = new List<DsbLogicalDevice>();
            SampleAvailability = new List<DsbSampleAvailability>();
        }

        /// <summary>Gets the logged series served by <see cref="GetRawData"/>.</summary>
        public TransportDataObject Data { get; private set; }

        /// <summary>Gets the logical devices served by <see cref="GetLogicalDevices"/>.</summary>
        public List<DsbLogicalDevice> LogicalDevices { get; private set; }

        /// <summary>Gets the device/topic pairs that have logged data.</summary>
        public List<DsbSampleAvailability> SampleAvailability { get; private set; }

        /// <summary>The pairs of the given devices and topics logged from <paramref name="startDate"/> to <paramref name="endDate"/>, both included.</summary>
        public TransportDataObject GetRawData(long[] logicalDeviceIds, long[] standardTopicIds, Timestamp startDate, Timestamp endDate)
        {
            var result = new TransportDataObject();
            TransportDataObject.VisitAllPairs(Data, (deviceId, timeZoneId, topicId, pair) =>
            {
                if (logicalDeviceIds.Contains(deviceId) && standardTopicIds.Contains(topicId)
                    && pair.TimestampUtc.UtcTicks >= startDate.UtcTicks && pair.TimestampUtc.UtcTicks <= endDate.UtcTicks)
                {
                    result.AddRow(deviceId, timeZoneId, topicId, pair.TimestampUtc, pair.Value, pair.Quality, pair.ErrorCode);
                }
            });
            return result;
        }

        public DsbLogicalDevice[] GetLogicalDevices()
        {
            return LogicalDevices.ToArray();
        }

        /// <summary>The availability of the device's topic, or <c>null</c> if it has logged none.</summary>
        public DsbSampleAvailability GetSampleAvailabilityForLogicalDeviceAndTopic(long logicalDeviceId, long topicId)
        {
            return SampleAvailability.FirstOrDefault(s => s.DeviceId == logicalDeviceId && s.TopicId == topicId);
        }

        public TransportDataObject GetRawDataByStream(long[] logicalStreamIds, Timestamp startDate, Timestamp endDate) { throw new NotSupportedException(); }

        public TransportDataObject GetRawDataByStreamRange(StreamRange[] streams) { throw new NotSupportedException(); }

        public RealTimeData GetRealTimeData(RealTimeDataRequest dataRequest) { throw new NotSupportedException(); }

        public DsbLogicalDevice[] GetRealTimeDevices() { throw new NotSupportedException(); }

        public DsbDevice[] GetDevices() { throw new NotSupportedException(); }

        public string GetTimeZoneIdForDevice(string deviceReference) { throw new NotSupportedException(); }

        public DsbTopic[] GetTopicsForTopicIds(long[] topicIds) { throw new NotSupportedException(); }

        public DsbTopic[] GetTopics() { throw new NotSupportedException(); }

        public DsbTopic[] GetTopicsForLogicalDevice(long logicalDeviceId) { throw new NotSupportedException(); }

        public DsbLogicalDeviceData[] GetDataSourceDeviceData(IEnumerable<long> targetIds) { throw new NotSupportedException(); }

        public DsdInitializationData GetDsdCache(int dataSourceId) { throw new NotSupportedException(); }

        public void SetSampleAvailability(DsdSampleAvailability sampleAvailability) { throw new NotSupportedException(); }

        public void AddDeviceMappings(DsdDevice[] devices) { throw new NotSupportedException(); }

        public void AddTopicMappings(DsdTopic[] topics) { throw new NotSupportedException(); }

        public DsbTopic[] GetRealTimeTopicsForLogicalDevice(int logicalDeviceId) { throw new NotSupportedException(); }

        public void AddMappingOverride(DsdMappingOverride dsdMappingOverride) { throw new NotSupportedException(); }

        public DataSourceInformation CreateDataSource(string dataSourceFamilyName, string dataSourceTypeVersion, string dataSourceSignature, string dataSourceInstanceName, TimeSpan updateInterval) { throw new NotSupportedException(); }

        public DataSourceInformation GetDataSourceBySignature(string dataSourceSignature) { throw new NotSupportedException(); }

        public UnitConversionReadOnlyDataStore GetUnitConversionDataStore() { throw new NotSupportedException(); }
    }
}
