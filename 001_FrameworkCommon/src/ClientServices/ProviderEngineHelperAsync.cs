namespace Framework.Common.ClientServices
  {
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.ServiceModel;
  using System.ServiceModel.Channels;
  using Factory;
  using Framework.Interfaces.Diagnostic;
  using Framework.Interfaces.ProviderEngine;
  using Framework.Common.ProviderEngine;

  /// <summary>
  /// The ProviderEngineHelperAsync class provides a wrapper to managing
  /// the communication with provider requests in an easier manner.
  /// </summary>
  class ProviderEngineHelperAsync : IDisposable
    {
    /// <summary>
    /// The claim check of the submitted request.
    /// </summary>
    private ClaimCheck _token;

    /// <summary>
    /// The logger.
    /// </summary>
    private readonly ILogger _logger;

    /// <summary>
    /// The service factory.
    /// </summary>
    private ServiceFactory _factory;

    /// <summary>
    /// Gets a reference to the request.
    /// </summary>
    /// <value>The request.</value>
    IRequest Request
      {
      get;
      set;
      }

    /// <summary>
    /// Gets the status of the request.
    /// </summary>
    /// <value>The status.</value>
    public TicketStatusReport Status
      {
      get;
      private set; 
      }

    /// <summary>
    /// Gets a count of the status request failures.
    /// </summary>
    /// <value>The number of times a status request fails.</value>
    public int StatusRequestFailCount
      {
      get;
      private set;
      }

    /// <summary>
    /// Gets a count of the status requests.
    /// </summary>
    /// <value>The number of times a status was checked.</value>
    public int StatusRequestCount 
      {
      get;
      private set;
      }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProviderEngineHelperAsync" /> class.
    /// </summary>
    public ProviderEngineHelperAsync()
      : this(null)
      {
      }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProviderEngineHelperAsync" /> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    public ProviderEngineHelperAsync(ILogger logger)
      {
      _logger = logger;
      // Status is never null after construction. It starts as a "not requested" report whose
      // CurrentState is the enum default, and IsResponseReady evaluates that state like any other.
      Status = GetInitialStatus();
      }

    /// <summary>
    /// Called to manage resources.
    /// </summary>
    public void Dispose()
      {
      Dispose(true);
      GC.SuppressFinalize(this);
      }

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
    protected virtual void Dispose(bool disposing)
      {
      // Only the factory is owned and disposed. Request is not cleared, so PrepareProviderProxy
      // will not resolve a new proxy or create a new factory later.
      if (disposing && _factory != null)
        {
        _factory.Dispose();
        _factory = null;
        }
      }

    /// <summary>
    /// Creates the request.
    /// </summary>
    /// <param name="message">The message.</param>
    public void SubmitRequest(Message message)
      {
      Log("Submitting request.");
      try
        {
        // The counters are reset per submission, so they describe only the current request.
        StatusRequestFailCount = 0;
        StatusRequestCount = 0;
        // The proxy is resolved once and reused for every later submission.
        PrepareProviderProxy();
        // _token identifies this request in all later status and result calls.
        _token = Request.SubmitRequest(message);
        }
      catch (System.Threading.ThreadAbortException ex)
        {
        Status = GetErrorStatus(ex);
        throw;
        }
      catch (CommunicationException ex)
        {
        Status = GetErrorStatus(ex);
        throw;
        }
      }

    /// <summary>
    /// Queries the request for status.
    /// </summary>
    public void UpdateRequestStatus()
      {
      // This check sits outside the try, so calling before SubmitRequest throws and is not counted
      // as a status request.
      ValidateProviderProxy();
      try
        {
        // The count includes attempts that fail.
        StatusRequestCount++;
        // A null report becomes an error status with the Unknown state, which IsResponseReady
        // treats as ready.
        Status = Request.GetRequestStatus(_token) ?? GetErrorStatus(); // Never want a null value.
        // The reset on success makes StatusRequestFailCount a count of consecutive failures.
        StatusRequestFailCount = 0;
        }
      catch (CommunicationException ex)
        {
        // Communication failures are swallowed here. The caller has to watch
        // StatusRequestFailCount or Status to react.
        Status = GetErrorStatus(ex);
        StatusRequestFailCount++;
        // LogDebug passes isError false, so the failure is logged at Information priority.
        LogDebug("UpdateRequestStatus", ex);
        }
      }

    /// <summary>
    /// Attempts to retrieve results.
    /// </summary>
    /// <returns>The results.</returns>
    public Message RetrieveResults()
      {
      ValidateProviderProxy();
      try
        {
        // Any ready state carrying a non-empty ImmediateResult is answered locally, without a
        // GetResults call to the provider.
        var message = GetMessageFromImmediateResult();
        if (message == null)
          {
          message = Request.GetResults(_token);
          }

        return message;
        }
      catch (CommunicationException ex)
        {
        // The error status replaces the last report before the exception is rethrown.
        Status = GetErrorStatus(ex);
        throw;
        }
      }

    /// <summary>
    /// Gets a formatted string containing the current ticket status.
    /// </summary>
    /// <returns>The formatted ticket status.</returns>
    public string GetFormattedTicketStatus()
      {
      return Status == null 
        ? "NO STATUS" 
        : string.Format("{0}; {1}", Status.CurrentState, Status.Information);
      }

    /// <summary>
    /// Determines whether the response is ready.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if the response is ready; otherwise, <c>false</c>.
    /// </returns>
    public bool IsResponseReady()
      {
      var isReady = false;

      if (Status != null)
        {
        switch (Status.CurrentState)
          {
          // Every error status uses Unknown, so a failed or empty status query also reads as
          // ready.
          case RequestState.Unknown:
          case RequestState.Completed:
          case RequestState.ServerBusy:
          case RequestState.ImmediateResult:
          case RequestState.InvalidParameters:
          case RequestState.ServerError:
            isReady = true;
            break;  
          }
        }

      return isReady;
      }

    /// <summary>
    /// Determines whether the response result is available.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if the response result is available.; otherwise, <c>false</c>.
    /// </returns>
    public bool IsResultAvailable()
      {
      return Status != null && Status.CurrentState == RequestState.ImmediateResult;
      }

    /// <summary>
    /// Prepares the service proxy.
    /// </summary>
    void PrepareProviderProxy()
      {
      // Once set, Request is never re-resolved.
      if (Request != null)
        {
        return;
        }

      // An existing factory is reused, so a second one is never created while the first is held.
      _factory = _factory ?? new ServiceFactory();

      Request = _factory.ResolveService<IRequest>();
      }

    /// <summary>
    /// Validates the provider request normally generated by SubmitRequest.
    /// </summary>
    /// <exception cref="System.InvalidOperationException">Provider request is not initialized.</exception>
    [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "SubmitRequest", Justification = "This is a developer error - need to tell them the method name.")]
    void ValidateProviderProxy()
      {
      if (Request == null)
        {
        throw new InvalidOperationException("Provider Request is null. Call SubmitRequest first.");
        }
      }

    /// <summary>
    /// Gets the message from immediate result.
    /// </summary>
    /// <returns>The message.</returns>
    Message GetMessageFromImmediateResult()
      {
      Message message = null;
      if (IsResponseReady() && !string.IsNullOrEmpty(Status.ImmediateResult))
        {
        message = ProviderMessage.CreateResultMessage(Status.ImmediateResult);
        }

      return message;
      }

    /// <summary>
    /// Gets the initial status.
    /// </summary>
    /// <returns>The status.</returns>
    private static TicketStatusReport GetInitialStatus()
      {
      return new TicketStatusReport
        {
        Information = FrameworkCommonResources.ProviderHelperStatusNotRequested,
        ReasonForLastRetryOrFailure = FrameworkCommonResources.ProviderHelperStatusNotRequested,
        };
      }

    /// <summary>
    /// Gets the error status.
    /// </summary>
    /// <param name="exception">The exception.</param>
    /// <returns>The status.</returns>
    private static TicketStatusReport GetErrorStatus(Exception exception)
      {
      // A null exception yields the default "no status returned" reason.
      return GetErrorStatus(exception == null ? null : exception.Message);
      }

    /// <summary>
    /// Gets the error status.
    /// </summary>
    /// <param name="reason">The reason.</param>
    /// <returns>The status.</returns>
    private static TicketStatusReport GetErrorStatus(string reason = null)
      {
      return new TicketStatusReport
        {
        CurrentState = RequestState.Unknown,
        Information = FrameworkCommonResources.ProviderHelperNoStatusReturned,
        ReasonForLastRetryOrFailure = reason ?? FrameworkCommonResources.ProviderHelperNoStatusReturned
        };
      }

    /// <summary>
    /// Logs an error.
    /// </summary>
    /// <param name="method">The calling method.</param>
    /// <param name="exception">The exception.</param>
    [LogCollector]
    public void LogError(string method, System.Exception exception)
      {
      Log(true, method, exception);
      }

    /// <summary>
    /// Logs the results of a request.
    /// </summary>
    /// <param name="method">The calling method.</param>
    /// <param name="exception">The exception.</param>
    [LogCollector]
    public void LogDebug(string method, System.Exception exception)
      {
      Log(false, method, exception);
      }

    /// <summary>
    /// Logs the specified information.
    /// </summary>
    /// <param name="isError">if set to <c>true</c> [is error].</param>
    /// <param name="method">The method.</param>
    /// <param name="exception">The exception.</param>
    public void Log(bool isError, string method, Exception exception)
      {
      // With no logger, from the parameterless constructor for example, every logging method
      // silently does nothing.
      if (_logger == null)
        {
        return;
        }

      // An exception with no message, or no exception at all, still produces readable text.
      var reason = (exception == null ? null : exception.Message) ?? "No information available.";
      var entry = CreateLogEntry(isError, exception, "Problem in {0}: {1}", method, reason);
      _logger.Log(entry);
      }

    /// <summary>
    /// Logs the specified format.
    /// </summary>
    /// <param name="format">The format.</param>
    /// <param name="args">The args.</param>
    [LogCollector]
    public void Log(string format, params object[] args)
      {
      if (_logger == null)
        {
        return;
        }

      var entry = CreateLogEntry(false, format, args);
      _logger.Log(entry);
      }

    /// <summary>
    /// Logs the specified format and details.
    /// </summary>
    /// <param name="details">The details.</param>
    /// <param name="format">The format.</param>
    /// <param name="args">The args.</param>
    protected void LogWithDetails(string details, string format, params object[] args)
      {
      if (_logger == null)
        {
        return;
        }

      var entry = CreateLogEntry(false, format, args);
      entry.ExtendedInformation = details;
      _logger.Log(entry);
      }

    /// <summary>
    /// Creates the a log entry based on the provided values.
    /// </summary>
    /// <param name="isError">if set to <c>true</c> [is error].</param>
    /// <param name="format">The format.</param>
    /// <param name="args">The args.</param>
    /// <returns>A quick log entries.</returns>
    private LogEntry CreateLogEntry(bool isError, string format, params object[] args)
      {
      var priority = isError ? LogPriority.Error : LogPriority.Information;
      // Entries carry no categories, and the location comes from GetLocation.
      return LogEntry.Create(GetLocation(), null, priority, LoggerExtensionMethods.SafeStringFormat(format, args));
      }

    /// <summary>
    /// Gets the location.  Used for logging.
    /// </summary>
    /// <returns>The location.</returns>
    protected virtual string GetLocation()
      {
      // GetType reports the runtime type, so a derived class logs under its own name unless it
      // overrides this.
      return GetType().Name;
      }

    /// <summary>
    /// Creates a log entry.
    /// </summary>
    /// <param name="isError">if set to <c>true</c> [is error].</param>
    /// <param name="exception">The exception.</param>
    /// <param name="format">The format.</param>
    /// <param name="args">The args.</param>
    /// <returns>A log entry.</returns>
    private LogEntry CreateLogEntry(bool isError, Exception exception, string format, params object[] args)
      {
      var entry = CreateLogEntry(isError, format, args);
      // The exception object itself, not its text, is attached as ExtendedInformation.
      entry.ExtendedInformation = exception;
      return entry;
      }
    }
  }
