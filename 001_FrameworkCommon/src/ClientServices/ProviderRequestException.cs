namespace Framework.Common.ClientServices
  {
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.Serialization;
  using Framework.Common.Serialization;
  using Interfaces.ProviderEngine;

  /// <summary>
  /// Represents a error when running provider requests.
  /// </summary>
  [Serializable]
  public class ProviderRequestException : Exception
    {
    /// <summary>
    /// Gets the Id of the provider that was requested.
    /// </summary>
    /// <value>The provider id.</value>
    public string ProviderId { get; private set; }

    /// <summary>
    /// Gets the status of the request.
    /// </summary>
    /// <value>The status.</value>
    public TicketStatusReport Status { get; private set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProviderRequestException" /> class.
    /// </summary>
    public ProviderRequestException()
      {
      // Every public constructor fills in defaults, so ProviderId and Status are never null on a
      // constructed instance. Create replaces them afterwards.
      SetDefaultValues();
      }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProviderRequestException" /> class.
    /// </summary>
    /// <param name="message">The message.</param>
    public ProviderRequestException(string message)
      : base(message)
      {
      SetDefaultValues();
      }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProviderRequestException" /> class.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="inner">The inner.</param>
    public ProviderRequestException(string message, Exception inner)
      : base(message, inner)
      {
      SetDefaultValues();
      }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProviderRequestException" /> class.
    /// </summary>
    /// <param name="info">The info.</param>
    /// <param name="context">The context.</param>
    protected ProviderRequestException(SerializationInfo info, StreamingContext context)
      : base(info, context)
      {
      // The keys must match those written in GetObjectData.
      ProviderId = info.GetString("ProviderId");
      // The as cast gives null if the stored value is not a TicketStatusReport, so a deserialized
      // Status can be null.
      Status = info.GetValue("Status", typeof(TicketStatusReport)) as TicketStatusReport;
      }

    /// <summary>
    /// Sets the serialization info with information about the exception.
    /// </summary>
    /// <param name="info">The information that holds the serialized object data about the exception</param>
    /// <param name="context">The contextual information about the source or destination</param>
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
      {
      // Base data is written first so the message and inner exception survive serialization.
      base.GetObjectData(info, context);
      info.AddValue("ProviderId", ProviderId);
      // Status is stored as an object, so its type must itself be serializable by the formatter in
      // use.
      info.AddValue("Status", Status);
      }

    /// <summary>
    /// Sets the default values for the exception.
    /// </summary>
    private void SetDefaultValues()
      {
      ProviderId = "Unknown";
      Status = GetDefaultStatus();
      }

    /// <summary>
    /// Gets the default status.
    /// </summary>
    /// <returns>The default status.</returns>
    private static TicketStatusReport GetDefaultStatus()
      {
      // A new instance is built on every call, so exceptions never share a mutable status object.
      return new TicketStatusReport
        {
        CurrentState = RequestState.Unknown,
        ReasonForLastRetryOrFailure = "No status provided."
        };
      }

    /// <summary>
    /// Creates the exception based on the provider and buffering information.
    /// </summary>
    /// <param name="providerId">The provider id.</param>
    /// <param name="parameters">The parameters.</param>
    /// <param name="status">The ticket status.</param>
    /// <param name="exception">The underlying exception.</param>
    /// <returns>A new exception.</returns>
    public static ProviderRequestException Create(Guid providerId, object[] parameters, TicketStatusReport status, Exception exception)
      {
      // A null status is replaced so the message below can always read
      // ReasonForLastRetryOrFailure.
      status = status ?? GetDefaultStatus();
      var parameterInformation = GetParameterInformation(parameters);
      // The object initializer runs after the constructor's defaults and overrides them. Example
      // message: A problem occurred calling provider {guid} with parameters ["abc",5]: No status
      // provided.
      return new ProviderRequestException(
        string.Format("A problem occurred calling provider {0} with parameters {1}: {2}", providerId, parameterInformation, status.ReasonForLastRetryOrFailure),
        exception)
        {
        ProviderId = providerId.ToString(),
        Status = status
        };
      }

    /// <summary>
    /// Gets the parameter information.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    /// <returns>A string.</returns>
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    private static string GetParameterInformation(object[] parameters)
      {
      var data = "<none>";
      if (parameters != null)
        {
        // A parameter that cannot be serialized must not stop the exception from being built, so
        // the error becomes text in the message.
        try
          {
          var converter = new JsonSerializer();
          data = converter.Serialize(parameters);
          }
        catch (Exception ex)
          {
          data = string.Format("<could not convert: {0}>", ex.Message);
          }
        }

      return data;
      }
    }
  }
