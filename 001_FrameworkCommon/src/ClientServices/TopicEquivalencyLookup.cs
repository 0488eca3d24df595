namespace Framework.Common.ClientServices
  {
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Linq;

  using Framework.Common.Factory;
  using Framework.Interfaces.Configuration;
  using Framework.Interfaces.DataSourceBus;
  using Framework.Interfaces.ProviderEngine;

  /// <summary>
  /// This class is responsible for looking up and returning topic equivalency information.
  /// </summary>
  [FactoryProductionTarget(typeof(ITopicEquivalencyLookup))]
  public class TopicEquivalencyLookup : ITopicEquivalencyLookup
    {
    /// <summary>
    /// Configuration Item Type
    /// </summary>
    public const string ConfigurationItemType = "TopicEquivalency";

    /// <summary>
    /// Configuration item identifier
    /// </summary>
    public const string ConfigurationDefaultIdentifier = "Default";

    /// <summary>
    /// Gets the equivalent topics for the requested topic in priority order.
    /// </summary>
    /// <param name="masterTopicId">The master topic id.</param>
    /// <returns>
    /// A list of topics equivalent to the master topic in priority order.
    /// </returns>
    public long[] GetEquivalentTopics(long masterTopicId)
      {
      // When no configuration item exists, the result is an empty array, not null.
      var topics = new long[0];
      var configItem = GetConfigurationItemForMasterTopic(masterTopicId);

      if (configItem != null)
        {
        topics = ParseTopics(configItem.Value);
        }

      return topics;
      }

    /// <summary>
    /// Gets the available topics for the requested topic in priority order.
    /// </summary>
    /// <param name="deviceId">The device id.</param>
    /// <param name="masterTopicId">The master topic id.</param>
    /// <returns>
    /// A list of available topics in priority order.
    /// </returns>
    public long[] GetAvailableTopics(long deviceId, long masterTopicId)
      {
      // Keeps the configured priority order and drops topics that have no sample availability for
      // the device.
      return FilterTopicsByDevice(GetEquivalentTopics(masterTopicId), deviceId);
      }

    /// <summary>
    /// Gets the highest priority topic for the device based on available topics.
    /// </summary>
    /// <param name="deviceId">The device id.</param>
    /// <param name="masterTopicId">The master topic id.</param>
    /// <returns>
    /// The highest priority topic id available to the specified device.
    /// </returns>
    public long? GetHighestPriorityAvailableTopic(long deviceId, long masterTopicId)
      {
      long? topicId;
      topicId = default(long?);

      // An empty list, because no configuration exists, leaves the result null.
      var equivalentTopics = GetEquivalentTopics(masterTopicId);

      using (var factory = new ServiceFactory())
        {
        IDataSourceBus proxy = factory.ResolveService<IDataSourceBus>();

        // The first topic in configured order with availability wins, and the loop stops there.
        // With "12,7,30", if 12 has no sample and 7 does, the result is 7 and 30 is never queried.
        foreach (var topic in equivalentTopics)
          {
          var sample = proxy.GetSampleAvailabilityForLogicalDeviceAndTopic(deviceId, topic);
          if (sample != null)
            {
            topicId = topic;
            break;
            }
          }
        }

      return topicId;
      }

    /// <summary>
    /// Gets the configuration item for master topic specified.
    /// </summary>
    /// <param name="masterTopicId">The master topic id.</param>
    /// <returns>
    /// A configuration item for the master topic.
    /// </returns>
    static ConfigurationItem GetConfigurationItemForMasterTopic(long masterTopicId)
      {
      ConfigurationItem item;
      using (var factory = new ServiceFactory())
        {
        var proxy = factory.ResolveService<IConfigurationService>();
        // The invariant culture keeps the key format independent of the thread culture, so it
        // matches the stored configuration key.
        item = proxy.GetConfigurationsByItemTypeAndIdentifierAndKey(ConfigurationItemType, ConfigurationDefaultIdentifier, masterTopicId.ToString(CultureInfo.InvariantCulture));
        }

      return item;
      }

    /// <summary>
    /// Parses the topics.
    /// </summary>
    /// <param name="valueString">A comma separated value string with topic ids.</param>
    /// <returns>A list of topic ids.</returns>
    private static long[] ParseTopics(string valueString)
      {
      var list = new List<long>();

      if (!string.IsNullOrWhiteSpace(valueString))
        {
        // Entries that do not parse are skipped, and duplicates are kept. Surrounding spaces are
        // allowed by the default parse. "12, 7,x,,30" gives [12, 7, 30].
        var values = valueString.Split(new[] {','});
        foreach (var val in values)
          {
          long id = -1;
          if (long.TryParse(val, out id))
            {
            list.Add(id);
            }
          }
        }

      return list.ToArray();
      }

    /// <summary>
    /// Filters the topics by device.
    /// </summary>
    /// <param name="topicList">The topic list.</param>
    /// <param name="deviceId">The device id.</param>
    /// <returns>A list of filtered topics.</returns>
    private static long[] FilterTopicsByDevice(IEnumerable<long> topicList, long deviceId)
      {
      var list = new List<long>();
      // One service call is made per topic, all through the same proxy.
      using (var factory = new ServiceFactory())
        {
        var proxy = factory.ResolveService<IDataSourceBus>();
        foreach (var topic in topicList)
          {
          var sample = proxy.GetSampleAvailabilityForLogicalDeviceAndTopic(deviceId, topic);
          if (sample != null)
            {
            list.Add(topic);
            }
          }
        }

      return list.ToArray();
      }
    }
  }
