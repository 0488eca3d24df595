// Stands in for the product's data source map service (IDataSourceMapService), which is not in this tree: it maps the
// devices that the test or program gives it by their standard (device) id.
namespace Framework.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Framework.Interfaces.DataSourceDrivers;

    public class DataSourceMapService : IDataSourceMapService
    {
        /// <summary>Gets the devices the service maps.</summary>
        public List<DsdDevice> Devices { get; } = new List<DsdDevice>();

        /// <summary>The devices among <see cref="Devices"/> with the given device ids.</summary>
        public IEnumerable<DsdDevice> GetMappedDevicesFromStandardIds(IEnumerable<long> deviceIdList)
        {
            var ids = new HashSet<long>(deviceIdList ?? Enumerable.Empty<long>());
            return Devices.Where(d => ids.Contains(d.DeviceId)).ToList();
        }

        public IEnumerable<DsdTopic> GetMappedTopics(IEnumerable<string> dataSourceTopicRepresentationList) => throw new NotSupportedException();

        public IEnumerable<DsdDevice> GetMappedDevices(IEnumerable<string> dataSourceDeviceRepresentationList) => throw new NotSupportedException();

        public IEnumerable<DsdTopic> GetMappedTopicsFromStandardIds(IEnumerable<long> topicIdList) => throw new NotSupportedException();

        public string GetDataSourceSignature() => throw new NotSupportedException();
    }
}
