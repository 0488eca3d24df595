namespace DraveDex.Cloud.Core.Registration
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Security;
	using System.Threading.Tasks;

	/// <summary>
	/// Provides a management base for agent registration.
	/// </summary>
	public abstract class RegistrationManagerBase
	{
		private const string BASE_LOG_TARGET = "Registration Manager";
		/// <summary>
		/// Retry delay after ServiceUnavailable or Incomplete results.
		/// </summary>
		private const int DEFAULT_REGISTRATION_RETRY_MINUTES = 60;

		/// <summary>
		/// At the 60-minute retry interval, 24 failed attempts span about one day.
		/// </summary>
		private const int RETRY_LOG_SUMMARY_COUNT = 24;
		/// <summary>
		/// 1440 minutes is 24 hours: the retry delay after a BadRequest result.
		/// </summary>
		private const int BAD_REQUEST_REGISTRATION_RETRY_MINUTES = 1440;
		private bool _loggedDelayedRegistration;
		private readonly SingleMessageLogger _singleLogger;
		/// <summary>
		/// MinValue makes the elapsed time huge, so the first attempt is never delayed.
		/// </summary>
		private DateTime _lastRegistrationAttemptUtc = DateTime.MinValue;
		/// <summary>
		/// Zero until the first failed result, so there is no delay before the first attempt.
		/// </summary>
		private TimeSpan _registrationRetryInterval = TimeSpan.Zero;
		private int _registrationAttempts;

		/// <summary>
		/// Gets a value indicating whether the agent should establish active connections to cloud services.
		/// </summary>
		/// <value>
		///   <c>true</c> if allow connection is enabled; otherwise, <c>false</c>.
		/// </value>
		public abstract bool AllowConnection { get; }

		/// <summary>
		/// Gets a value indicating whether the site is registered.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is site registered; otherwise, <c>false</c>.
		/// </value>
		public abstract bool IsSiteRegistered { get; }

		/// <summary>
		/// Gets a value indicating whether this system is licensed and can be registered.
		/// </summary>
		/// <value>
		///   <c>true</c> if this system is licensed; otherwise, <c>false</c>.
		/// </value>
		/// <returns>
		/// <c>true</c> if this instance is licensed; otherwise, <c>false</c>.
		/// </returns>
		public abstract bool IsLicensed { get; }

		/// <summary>
		/// Gets the agent registration service address.
		/// </summary>
		/// <value>
		/// The registration service address.
		/// </value>
		protected abstract string RegistrationAddress { get; }

		/// <summary>
		/// Called when the registration should be submitted to the service.
		/// </summary>
		/// <param name="identifier">The <see cref="SiteIdentifier" /> if available. This may be <c>null</c>.</param>
		/// <returns>
		/// A <see cref="RegistrationPayload" /> with the agent-specific or PMD-specific content.
		/// </returns>
		protected abstract RegistrationPayload GetRegistrationPayload(SiteIdentifier identifier);

		/// <summary>
		/// Initializes the site identifier used when registering the agent.
		/// </summary>
		/// <returns>
		/// An instance of <see cref="SiteIdentifier" /> to use when registering the agent.
		/// </returns>
		protected abstract SiteIdentifier InitializeSiteIdentifier();

		/// <summary>
		/// Called to save the connection string for subsequent connection attempts.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		protected abstract void SaveConnectionString(SecureString connectionString);

		/// <summary>
		/// Gets the target of the log messages.
		/// </summary>
		/// <value>
		/// The log target.
		/// </value>
		protected string LogTarget { get; }

		/// <summary>
		/// Gets or sets the last result from attempted registration.
		/// </summary>
		/// <value>
		/// The last result.
		/// </value>
		public RegistrationResult LastResult { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="RegistrationManagerBase"/> class.
		/// </summary>
		protected RegistrationManagerBase()
			: this(BASE_LOG_TARGET)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RegistrationManagerBase" /> class.
		/// </summary>
		/// <param name="logTarget">Name of the log target.</param>
		/// <exception cref="System.ArgumentNullException">logTarget</exception>
		protected RegistrationManagerBase(string logTarget)
		{
			if (string.IsNullOrWhiteSpace(logTarget))
			{
				throw new ArgumentNullException("logTarget");
			}

			this.LogTarget = logTarget;
			this._singleLogger = new SingleMessageLogger(this.LogTarget);
		}

		/// <summary>
		/// Gets a value indicating whether the agent can be executed based on the connection and registration settings.
		/// </summary>
		/// <returns>
		/// <c>true</c> if the agent can be executed; otherwise, <c>false</c>.
		/// </returns>
		[SuppressMessage(
			"Microsoft.Design",
			"CA1031:DoNotCatchGeneralExceptionTypes")]
		public bool CanAgentExecute()
		{
			// Registration runs synchronously here. Wait() wraps any failure in an
			// AggregateException, which is flattened for the log message.
			if (this.IsRegistrationRequired())
			{
				this._singleLogger.WriteInformation("Registering system with cloud services.", null);
				try
				{
					this.RegisterAgentAsync()
						.Wait();
					CloudLog.WriteVerbose(this.LogTarget, string.Format("System registration result: {0}.", this.IsSiteRegistered));
				}
				catch (AggregateException aex)
				{
					var aggregate = aex.Flatten();
					this._singleLogger.WriteInformation(string.Format("Registration was not completed: {0}", aggregate.Message), aggregate);
					return false;
				}
				catch (Exception ex)
				{
					this._singleLogger.WriteInformation(string.Format("Registration was not completed: {0}", ex.Message), ex);
					return false;
				}
			}

			// Re-evaluated after registration, so a successful attempt lets the agent execute in
			// the same call.
			var execute = this.AllowConnection && this.IsSiteRegistered;
			if (execute)
			{
				// Cleared only on success, so repeated failure messages are suppressed until the
				// agent actually runs.
				this._singleLogger.Reset();
			}

			return execute;
		}

		/// <summary>
		/// Returns <c>true</c> if the required config state for registration is complete.
		/// </summary>
		/// <returns>
		///   <c>true</c> if registration is required; otherwise, <c>false</c>.
		/// </returns>
		public bool IsRegistrationRequired()
		{
			// The license is checked only to choose which message to log. Both branches return
			// false.
			if (!this.AllowConnection)
			{
				if (!this.IsLicensed)
				{
					this._singleLogger.WriteInformation("System is not licensed. No information will be transmitted.", null);
					return false;
				}

				this._singleLogger.WriteInformation("Registration and cloud services are disabled. No information will be transmitted.", null);
				return false;
			}

			if (this.IsSiteRegistered)
			{
				CloudLog.WriteVerbose(this.LogTarget, "Agent is registered.");
				return false;
			}

			CloudLog.WriteVerbose(this.LogTarget, "Agent is not registered.");
			return true;
		}

		private bool IsRegistrationDelayActive
		{
			get
			{
				return this.ElapsedSinceLastRegistrationAttempt < this._registrationRetryInterval;
			}
		}

		private TimeSpan ElapsedSinceLastRegistrationAttempt
		{
			get
			{
				return DateTime.UtcNow - this._lastRegistrationAttemptUtc;
			}
		}

		/// <summary>
		/// Registers the agent asynchronously with the PME cloud services.
		/// </summary>
		public async Task RegisterAgentAsync()
		{
			// Checks run in order: address, then site identifier, then license, then retry delay.
			// Only the delay check depends on earlier attempts.
			if (!this.ValidateRegistrationAddress())
			{
				return;
			}

			var siteId = this.InitializeSiteIdentifier();
			if (!this.IsReadyForRegistration(siteId))
			{
				return;
			}

			this._singleLogger.WriteInformation(string.Format("Registering site {0} with cloud services.", siteId.UniqueKey), null);
			try
			{
				// Counted and stamped before the payload is built, so an attempt that throws still
				// counts toward the delay and the log summary.
				this._registrationAttempts++;
				this._lastRegistrationAttemptUtc = DateTime.UtcNow;
				var registrationPayload = this.GetRegistrationPayload(siteId);
				var reg = new RegistrationHelper(this.RegistrationAddress);
				// ConfigureAwait(false) keeps CanAgentExecute's blocking Wait from needing the
				// caller's context to resume.
				this.LastResult = await reg.RegisterAsync(registrationPayload)
					.ConfigureAwait(false);
				if (this.LastResult == RegistrationResult.Success)
				{
					// Reached only on Success, which the helper sets only when a non-blank
					// connection string was received. That means null is not passed here.
					this.SaveConnectionString(reg.ConnectionString);
					CloudLog.WriteInformation(this.LogTarget, string.Format("Registration for site {0} completed.", siteId.UniqueKey));
				}
				else if (this.LastResult == RegistrationResult.BadRequest)
				{
					CloudLog.WriteInformation(this.LogTarget, string.Format("Registration for site {0} could not be completed. {1}", siteId.UniqueKey, reg.ErrorMessage));
					this._registrationRetryInterval = TimeSpan.FromMinutes(BAD_REQUEST_REGISTRATION_RETRY_MINUTES);
				}
				else
				{
					// Incomplete results also reach this branch and use the 60-minute delay.
					this.LogRegistrationFailure(string.Format("Registration for site {0} could not be completed. {1}", siteId.UniqueKey, reg.ErrorMessage), null);
					this._registrationRetryInterval = TimeSpan.FromMinutes(DEFAULT_REGISTRATION_RETRY_MINUTES);
				}
			}
			catch (Exception ex)
			{
				// An exception leaves the retry interval as it was, so with no earlier failed
				// result the next call may retry at once.
				this.LogRegistrationFailure(string.Format("Registration for site {0} was not successful. {1}", siteId.UniqueKey, ex.Message), ex);
			}
		}

		private bool IsReadyForRegistration(SiteIdentifier pmeSiteId)
		{
			if (pmeSiteId == null)
			{
				this._singleLogger.WriteInformation("Could not write registration identity to registry.", null);
				return false;
			}

			if (!this.IsLicensed)
			{
				this._singleLogger.WriteInformation("Required registration data is not available. Cannot register the agent.", null);
				return false;
			}

			if (this.IsRegistrationDelayActive)
			{
				// The flag is passed by reference so the delay message is logged once per delay
				// period.
				this._singleLogger.WriteDiagnostic(
					ref this._loggedDelayedRegistration,
					string.Format("Registration has been delayed for {0} minutes.", this._registrationRetryInterval.TotalMinutes),
					null);
				return false;
			}
			// Cleared when the delay ends, so the next delay is logged again.
			this._loggedDelayedRegistration = false;
			return true;
		}

		private void LogRegistrationFailure(string message, Exception exception)
		{
			// The summary is written only when the single-message logger returns false and at
			// least 24 attempts have been made. The counter then restarts.
			if (!this._singleLogger.WriteInformation(message, exception) &&
				this._registrationAttempts >= RETRY_LOG_SUMMARY_COUNT)
			{
				CloudLog.WriteInformation(this.LogTarget, string.Format("Registration has been attempted {0} times. Original message: {1}", this._registrationAttempts, message));
				this._registrationAttempts = 0;
			}
		}

		private bool ValidateRegistrationAddress()
		{
			if (string.IsNullOrWhiteSpace(this.RegistrationAddress))
			{
				this._singleLogger.WriteInformation("Registration address is not configured.", null);
				return false;
			}

			try
			{
				// A relative address fails here with UriFormatException because the kind is
				// Absolute.
				var url = new Uri(this.RegistrationAddress, UriKind.Absolute);
				// Non-HTTPS addresses only produce a warning and are still accepted.
				if (url.Scheme != Uri.UriSchemeHttps)
				{
					this._singleLogger.WriteWarning(string.Format("Registration address does not use HTTPS: {0}", url), null);
				}

				return true;
			}
			catch (ArgumentException aex)
			{
				this._singleLogger.WriteInformation(string.Format("The registration address could not be parsed: {0}", aex.Message), aex);
			}
			catch (UriFormatException fex)
			{
				this._singleLogger.WriteInformation(string.Format("The registration address is not valid: {0}", fex.Message), fex);
			}

			return false;
		}
	}
}
