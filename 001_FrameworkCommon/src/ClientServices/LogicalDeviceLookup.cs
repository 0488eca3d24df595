namespace Framework.Common.ClientServices
{
  using System.Collections.Generic;
  using System.Linq;
  using Factory;
  using Interfaces.DataSourceBus;

  /// <summary>
  /// A class that handles the call to DSBService.
  /// </summary>
  public static class LogicalDeviceLookup
  {

    /// <summary>
    /// Looks up the logical devices.
    /// </summary>
    /// <param name="deviceIds">The device ids to look up.</param>
    /// <param name="location">The calling location.</param>
    /// <returns>
    /// Returns the logical devices found, keyed by device id.
    /// </returns>
    public static Dictionary<long, DsbLogicalDevice> GetLogicalDevices(IEnumerable<long> deviceIds, string location)
    {
      // Null ids, or no devices returned by the service, give an empty dictionary.
      var devices = new Dictionary<long, DsbLogicalDevice>();

      if (deviceIds != null)
      {
        DsbLogicalDevice[] logicalDevices = null;

        // The full device list is fetched in one call and filtered locally. The factory is
        // disposed before the filtering starts.
        using (var factory = new ServiceFactory(location))
        {
          var proxy = factory.ResolveService<IDataSourceBus>();
          logicalDevices = proxy.GetLogicalDevices();
        }

        if (logicalDevices != null)
        {
          foreach (var deviceId in deviceIds)
          {
            if (!devices.ContainsKey(deviceId))     // Faster than sorting unique list. 
            {
              // Linear scan for each distinct id, so cost grows with ids times devices. Ids with
              // no matching device are left out of the result.
              var device = logicalDevices.FirstOrDefault(s => s.LogicalDeviceId == deviceId);
              if (device != null)
              {
                devices.Add(deviceId, device);
              }
            }
          }
        }
      }

      return devices;
    }
  }
}
