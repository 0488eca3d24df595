namespace Framework.Common.ClientServices
{
  using System;
  using System.Collections.Generic;
  using System.ServiceModel.Channels;
  using Framework.Common.ProviderEngine;
  using Framework.Interfaces.Diagnostic;

  /// <summary>
  /// Manages the details of making a provider request
  /// </summary>
  /// <typeparam name="TResult">The type of the result.</typeparam>
  public class ProviderEngineHelper<TResult> : ProviderEngineHelper
  {
    /// <summary>
    /// The result retrieved from a call to <see cref="GetData"/>.
    /// </summary>
    private TResult _result;

    /// <summary>
    /// The provider to use.
    /// </summary>
    private readonly Guid _provider;

    /// <summary>
    /// The result returned from the provider.
    /// </summary>
    /// <value>The result.</value>
    public TResult Result
    {
      get { return _result; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProviderEngineHelper{TResult}"/> class.
    /// </summary>
    public ProviderEngineHelper(Guid provider)
    {
      _provider = provider;
      // Result stays at the default value until a GetData call succeeds.
      _result = default(TResult);
    }

    /// <summary>
    /// Gets the data.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    /// <param name="typeHints">The type hints.</param>
    /// <param name="logger">The logger.</param>
    /// <returns>The result returned from the provider.</returns>
    public TResult GetData(object[] parameters, Type[] typeHints, ILogger logger)
    {
      // This overload allows cached data.
      return GetData(parameters, typeHints, true, logger);
    }

    /// <summary>
    /// Gets the data.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    /// <param name="typeHints">The type hints.</param>
    /// <param name="useCache">if set to <c>true</c> [use cache].</param>
    /// <param name="logger">The logger.</param>
    /// <returns>The result returned from the provider.</returns>
    public TResult GetData(object[] parameters, Type[] typeHints, bool useCache, ILogger logger)
    {
      try
      {
        // Request and response messages are both disposed when the block exits, including when an
        // exception is thrown.
        using (var messageHelper = ProviderMessage.CreateRequestMessage(_provider, parameters, typeHints, useCache))
        using (var data = GetData(messageHelper, logger))
        {
          string result;
          // A null response, or one without serialized result data, is treated as failure.
          if (data != null && ProviderMessage.TryGetSerializedResultData(data, out result))
          {
            // Stored so the Result property reflects the last successful call. A failed call
            // leaves the previous value in place.
            _result = DeserializeResult(result, typeHints);
            return _result;
          }

          // Status comes from the base helper and describes how the request ended. It feeds the
          // exception message.
          throw ProviderRequestException.Create(_provider, parameters, Status, null);
        }
      }
      catch (ProviderRequestException)
      {
        // Exceptions already built with provider details pass through unchanged, so they are not
        // wrapped twice.
        throw;
      }
      catch (Exception ex)
      {
        // Every other failure, including deserialization errors, is wrapped with the provider id,
        // the parameters and the request status.
        throw ProviderRequestException.Create(_provider, parameters, Status, ex);
      }
    }

    /// <summary>
    /// Deserializes the result.  Allows for this to be overridden to provide a custom
    /// deserializer.
    /// </summary>
    /// <param name="serializedResultData">The serialized result data.</param>
    /// <param name="typeHints">The type hints.</param>
    /// <returns>TResult.</returns>
    /// <exception cref="System.Runtime.Serialization.SerializationException"></exception>
    protected virtual TResult DeserializeResult(string serializedResultData, IEnumerable<Type> typeHints)
    {
      // The request's type hints are passed along to the serializer.
      return ResultSerializer.Deserialize<TResult>(serializedResultData, typeHints);
    }
  }
}
