/*
 * Holds the configuration, log target and one DSP platform client that the PME cloud agent clients
 * build on, and opens and closes that client's connection, while subclasses decide how messages
 * are sent and commands dispatched. The constructor applies the configured log directory, optional
 * message logging and proxy to the DspPlatformClient type, and only then creates the instance that
 * Client exposes. Connect and Disconnect share one lock and the IsConnected flag, so each start or
 * stop happens once per change of state, and disposal disconnects before the client is disposed.
 */
namespace DraveDex.Cloud.Agent.Pme.Service
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using ValreNex.SystemLog;
	using Agent.Dsp;
	using Core;
	using Core.Diagnostics;
	using Core.Models;
	using Core.Transport;

	/// <summary>
	/// Handles interaction with PME Connected Services Agent.
	/// </summary>
	public abstract class CloudAgentClientBase : ICloudAgentClient
	{
		private readonly DspPlatformClient _dspClient;
		/// <summary>
		/// Serializes Connect and Disconnect so Start and Stop are never run on _dspClient at the
		/// same time.
		/// </summary>
		private readonly object _connectionLock = new object();

		/// <inheritdoc cref="ICloudAgentClient.SendMessage"/>
		public abstract void SendMessage(CloudAgentMessage message);

		/// <inheritdoc cref="ICloudAgentClient.DispatchCommands"/>
		public abstract void DispatchCommands(CommandSet commandSet);

		/// <summary/>
		protected AgentConfiguration Configuration { get; }

		/// <summary/>
		protected ICloudDataClient Client { get; }

		/// <summary/>
		protected string LogTarget { get; }

		/// <inheritdoc cref="ICloudAgentClient.IsConnected"/>
		public bool IsConnected { get; private set; }

		/// <inheritdoc/>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
		protected CloudAgentClientBase(string logTarget)
		{
			// A null, empty or whitespace target falls back to "Cloud Agent".
			LogTarget = string.IsNullOrWhiteSpace(logTarget) ? "Cloud Agent" : logTarget;

			Configuration = new AgentConfiguration();
			
			Logger.WriteDiagnostic(LogTarget, string.Format("Agent key:      {0}", Configuration.SiteIdentifier.UniqueKey));
			Logger.WriteDiagnostic(LogTarget, string.Format("Agent identity: {0}", Configuration.SiteIdentifier.Value));
			if (!string.IsNullOrWhiteSpace(Configuration.DiagnosticDataDirectory))
			{
				DspPlatformClient.SetNativeAgentLogDirectory(Configuration.DiagnosticDataDirectory);

				// Message logging needs both a configured diagnostic directory and the
				// EnableMessageLogging setting, and it writes to MessageLogDirectory rather than
				// the diagnostic directory.
				if (CoreExtensions.IsSettingActive("EnableMessageLogging"))
				{
					DspPlatformClient.MessageLogger = new CloudMessageLogger(Configuration.MessageLogDirectory)
					{
						Enabled = true,
					};
				}
			}

			if (!string.IsNullOrWhiteSpace(Configuration.ProxyAddress))
			{
				DspPlatformClient.SetProxy(Configuration.ProxyAddress);
			}

			_dspClient = new DspPlatformClient() { Diagnostics = CloudMessageDiagnostic.Instance };
			Client = _dspClient;
		}

		/// <summary>
		/// Connects to the PME Connected Services data service.
		/// </summary>
		protected void Connect()
		{
			// Checked once without the lock for a cheap early return, then again under it because
			// another thread may have connected in between.
			if (IsConnected)
				return;

			lock (_connectionLock)
			{
				if (IsConnected)
					return;

				Logger.WriteInformation(LogTarget, "Connecting to cloud services.");
				_dspClient.Start(Configuration.Connection, LogTarget);
				// Set only after Start returns, so if Start throws the flag stays false and a
				// later Connect tries again.
				IsConnected = true;
				Logger.WriteDiagnostic(LogTarget, "Connection to cloud services successful.");
			}
		}

		/// <summary>
		/// Disconnects from the PME Connected Services data service.
		/// </summary>
		public void Disconnect(DataQualityReason reason)
		{
			if (!IsConnected)
				return;

			lock (_connectionLock)
			{
				if (!IsConnected)
					return;
				
				Logger.WriteInformation(LogTarget, "Disconnecting from cloud services.");
				// Stop gets up to 15 seconds and records the caller's reason.
				_dspClient.Stop(TimeSpan.FromSeconds(15), reason);
				IsConnected = false;
				Logger.WriteDiagnostic(LogTarget, "Disconnection from cloud services successful.");
			}
		}

		/// <inheritdoc/>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Diversion is the reason recorded when the client is disposed while still
				// connected; when already disconnected this call returns at once.
				Disconnect(DataQualityReason.Diversion);
				_dspClient?.Dispose();
			}
		}

		/// <inheritdoc/>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
