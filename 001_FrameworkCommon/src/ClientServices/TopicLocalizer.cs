namespace Framework.Common.ClientServices
  {
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading;
  using Framework.Interfaces.DataSourceBus;
  using Framework.Interfaces.ProviderEngine;

  /// <summary>
  /// A class that handles the translation of topic ids to localized topic objects.
  /// </summary>
  public static class TopicLocalizer
    {
    /// <summary>
    /// Translates the topic id.
    /// </summary>
    /// <param name="topicIds">The topic ids to translate.</param>
    /// <returns>Returns the localized topics.</returns>
    public static Dictionary<long, DsbTopic> GetLocalizedTopics(IEnumerable<long> topicIds)
      {
      // Uses the current thread's UI culture name, such as en-US, so results depend on the calling
      // thread.
      return GetLocalizedTopics(topicIds, Thread.CurrentThread.CurrentUICulture.Name);
      }

    /// <summary>
    /// Translates the topic id.
    /// </summary>
    /// <param name="topicIds">The topic ids to translate.</param>
    /// <param name="languageSpecifier">The language specifier.</param>
    /// <returns>
    /// Returns the localized topics.
    /// </returns>
    public static Dictionary<long, DsbTopic> GetLocalizedTopics(IEnumerable<long> topicIds, string languageSpecifier)
      {
      var data = new Dictionary<long, DsbTopic>();

      var helper = new ProviderEngineHelper<Dictionary<long, DsbTopic>>(ProviderDefinition.TranslateTopicsProvider);
      // The ids are enumerated once into an array, and a null sequence throws here. Values and
      // type hints must stay in the same order.
      object[] parameters = { topicIds.ToArray(), languageSpecifier };
      var types = new[] { typeof(long[]), typeof(string) };

      try
        {
        // GetData reports every failure as ProviderRequestException, so any failure returns an
        // empty dictionary instead of throwing.
        data = helper.GetData(parameters, types, null);
        }
      catch (ProviderRequestException)
        {
        }

      return data;
      }
    }
  }
