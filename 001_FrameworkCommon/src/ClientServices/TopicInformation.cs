namespace Framework.Common.ClientServices
  {
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Linq;
  using Framework.Interfaces.CommonDataStructures;
  using Framework.Interfaces.Metadata;

  /// <summary>
  /// This class provides convenience accessors for topic information and
  /// encapsulates the semantics of the values.
  /// </summary>
  public class TopicInformation
    {
    /// <summary>
    /// Metadata associated with the topic.
    /// </summary>
    private readonly ReadOnlyCollection<MetadataItemValue> _topicMetadata;

    /// <summary>
    /// Initializes a new instance of the <see cref="TopicInformation" /> class.
    /// </summary>
    /// <param name="topicId">The topic id.</param>
    /// <param name="metadata">The metadata.</param>
    public TopicInformation(long topicId, IEnumerable<MetadataItemValue> metadata)
      {
      TopicId = topicId;

      // Null metadata is rejected, while an empty sequence is allowed, and then every lookup
      // returns null.
      if (metadata == null)
        {
        throw new ArgumentNullException("metadata");
        }

      // The sequence is copied once, so later changes to the source do not affect this instance
      // and it is enumerated only once.
      _topicMetadata = new ReadOnlyCollection<MetadataItemValue>(metadata.ToList());
      }

    /// <summary>
    /// Gets the topic id.
    /// </summary>
    /// <value>The topic id.</value>
    public long TopicId { get; private set; }

    /// <summary>
    /// Determines whether the topic is cumulative.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if it is accumulative; otherwise, <c>false</c>.
    /// </returns>
    public bool IsCumulative()
      {
      // Names and values are compared exactly, with == being case-sensitive.
      return DoesMetadataHaveValue("CDM.MdName.ACCUMULATION_TYPE", "CDM.MdValue.CUMULATIVE");
      }

    /// <summary>
    /// Determines whether this topic is a master topic.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if this topic is a master topic; otherwise, <c>false</c>.
    /// </returns>
    public bool IsMasterTopic()
      {
      return DoesMetadataHaveValue("CDM.MdName.MASTERTOPIC", "CDM.MdValue.MASTERTOPIC");
      }

    /// <summary>
    /// Gets the device aggregation method for the topic.
    /// </summary>
    /// <returns>The aggregation method.</returns>
    public AggregationMethod GetDeviceAggregationMethod()
      {
      var method = AggregationMethod.Average;
      // An explicit DEVICE_AGGREGATION value always wins, and an unrecognised value falls back to
      // Average. Inference applies only when the value is missing or empty.
      if (!string.IsNullOrEmpty(GetMetadataValue("CDM.MdName.DEVICE_AGGREGATION")))
        {
        switch (GetMetadataValue("CDM.MdName.DEVICE_AGGREGATION"))
          {
          case "CDM.MdValue.SUM":
            method = AggregationMethod.Sum;
            break;
          case "CDM.MdValue.MINIMUM":
            method = AggregationMethod.Minimum;
            break;
          case "CDM.MdValue.MAXIMUM":
            method = AggregationMethod.Maximum;
            break;
          case "CDM.MdValue.AVERAGE":
          default:
            method = AggregationMethod.Average;
            break;
          }
        }
      else if (DoesMetadataHaveValue("CDM.MdName.QUANTITY", "CDM.MdValue.ENERGY", "CDM.MdValue.POWER", "CDM.MdValue.VOLUME", "CDM.MdValue.MASS", "CDM.MdValue.CURRENT", "CDM.MdValue.COUNT") &&
               DoesMetadataHaveValue("CDM.MdName.MEASURED_PROPERTY", "CDM.MdValue.AMOUNT", "CDM.MdValue.FLOW_RATE") &&
               !DoesMetadataHaveValue("CDM.MdName.TIME_AGGREGATION", "CDM.MdValue.N/A"))
        {
        // All three conditions must hold. A missing TIME_AGGREGATION counts as not N/A, so ENERGY
        // with AMOUNT and no time aggregation gives Sum.
        method = AggregationMethod.Sum;
        }

      return method;
      }

    /// <summary>
    /// Gets the time aggregation method for the topic.
    /// </summary>
    /// <returns>The aggregation method.</returns>
    public AggregationMethod GetTimeAggregationMethod()
      {
      var method = AggregationMethod.Average;

      // A missing value is null and falls to the default branch.
      switch (GetMetadataValue("CDM.MdName.TIME_AGGREGATION"))
        {
        case "CDM.MdValue.SUM":
          method = AggregationMethod.Sum;
          break;
        case "CDM.MdValue.AVERAGE":
          method = AggregationMethod.Average;
          break;
        case "CDM.MdValue.MINIMUM":
          method = AggregationMethod.Minimum;
          break;
        case "CDM.MdValue.MAXIMUM":
          method = AggregationMethod.Maximum;
          break;
        default:
          // Consumption topics with no recognised time aggregation are summed. An explicit AVERAGE
          // still wins over consumption.
          if (GetMetadataValue("CDM.MdName.APPLICATION") == "CDM.MdValue.CONSUMPTION")
            {
            method = AggregationMethod.Sum;
            break;
            }

          method = AggregationMethod.Average;
          break;
        }

      return method;
      }

    /// <summary>
    /// Gets the metadata value.
    /// </summary>
    /// <param name="metadataName">Name of the metadata.</param>
    /// <returns>The metadata value.</returns>
    public string GetMetadataValue(string metadataName)
      {
      // When a name appears more than once the first entry wins. A missing name gives null.
      return _topicMetadata
        .Where(metadata => metadata.Name == metadataName)
        .Select(metadata => metadata.Value)
        .FirstOrDefault();
      }

    /// <summary>
    /// Determines whether [does metadata have value] [the specified metadata value].
    /// </summary>
    /// <param name="metadataName">Name of the metadata.</param>
    /// <param name="metadataValues">The metadata values.</param>
    /// <returns>True if the metadata has the value, otherwise false.</returns>
    private bool DoesMetadataHaveValue(string metadataName, params string[] metadataValues)
      {
      // Only an explicit null argument reaches this. Calling with no values gives an empty array
      // and also returns false.
      if (metadataValues == null)
        {
        return false;
        }

      var value = GetMetadataValue(metadataName);

      // A missing name yields null, which matches none of the non-null candidate values.
      return metadataValues.Any(v => v == value);
      }
    }
  }
