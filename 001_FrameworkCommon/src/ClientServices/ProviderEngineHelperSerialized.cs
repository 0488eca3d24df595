namespace Framework.Common.ClientServices
  {
  using System.ServiceModel.Channels;
  using Framework.Common.ProviderEngine;
  using Interfaces.Diagnostic;

  /// <summary>
  /// A class that help allows (non WCF) callers to retrieve serialized provider data.
  /// </summary>
  public class ProviderEngineHelperSerialized: ProviderEngineHelper
    {
    /// <summary>
    /// Gets the serialized result.
    /// </summary>
    /// <param name="requestMessage">The request message.</param>
    /// <param name="logger">The logger.</param>
    /// <returns>The result data.</returns>
    public string GetSerializedResult(Message requestMessage, ILogger logger)
      {
      string data;
      // The success flag is ignored. A failed extraction returns whatever the out parameter was
      // set to rather than throwing.
      ProviderMessage.TryGetSerializedResultData(GetData(requestMessage, logger), out data);
      return data;
      }
    }
  }
