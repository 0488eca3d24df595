namespace Framework.Common.ClientServices
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.Linq;

  /// <summary>
  /// A class that handles the logging of a tuple of deviceId and topicId to be used for audit trail with actual field locations.
  /// </summary>
  public class TopicEquivalencyAuditTrailLogger
  {
    /// <summary>
    /// Pairs keep insertion order and duplicates. Each pair produces its own log entry.
    /// </summary>
    private List<Tuple<long, long>> _deviceTopicPairs = new List<Tuple<long, long>>();
    private const string LogLocation = "MeasurementEquivalency";

    /// <summary>
    /// Adds the device topic pair.
    /// </summary>
    /// <param name="deviceId">The device id.</param>
    /// <param name="topicId">The topic id.</param>
    public void AddDeviceTopicPair(long deviceId, long topicId)
    {
      _deviceTopicPairs.Add(new Tuple<long, long>(deviceId, topicId));
    }

    /// <summary>
    /// Logs the audit trail.
    /// </summary>
    /// <param name="location">The calling location.</param>
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
    public void LogAuditTrail(string location)
    {
      try
      {
        // When there are no pairs, there are no service calls and nothing is logged.
        if (_deviceTopicPairs.Count > 0)
        {
          // Ids are de-duplicated so each lookup receives every id only once.
          Dictionary<long, Interfaces.DataSourceBus.DsbLogicalDevice> devices =
            LogicalDeviceLookup.GetLogicalDevices(_deviceTopicPairs.Select(item => item.Item1).Distinct(), location);

          var topics = TopicLocalizer.GetLocalizedTopics(_deviceTopicPairs.Select(item => item.Item2).Distinct());


          using (var logger = new LoggerClient(LogLocation))
          {
            string deviceName = string.Empty;
            string topicName = string.Empty;

            foreach (var deviceTopicPair in _deviceTopicPairs)
            {

              Interfaces.DataSourceBus.DsbLogicalDevice device = null;
              // An unknown device or topic is logged with an empty name rather than skipped.
              deviceName = devices.TryGetValue(deviceTopicPair.Item1, out device) ? device.Name : string.Empty;

              Interfaces.DataSourceBus.DsbTopic topic = null;
              topicName = topics.TryGetValue(deviceTopicPair.Item2, out topic) ? topic.DisplayName : string.Empty;

              // The topic id is logged as well, so the entry stays traceable when the name is
              // empty.
              logger.LogInformation(logger.ClientCategories, FrameworkCommonResources.MeasurementEquivalencyRequestAuditMessage, deviceName, topicName, deviceTopicPair.Item2);
            }
          }
        }
      }
      catch (Exception)
      {
        // The list is cleared only here, and the exception is swallowed. After a successful call
        // the pairs remain, and a later call logs them again.
        _deviceTopicPairs.Clear();
      }
    }
  }
}
