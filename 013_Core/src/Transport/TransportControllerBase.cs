namespace DraveDex.Cloud.Core.Transport
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using DraveDex.Cloud.Core.Configuration;
	using DraveDex.Cloud.Core.Models;

	/// <summary>
	/// Provides a base implementation of <see cref="ITransportController" /> for simple cloud agent messages.
	/// </summary>
	/// <typeparam name="T">The type of message managed by the controller.</typeparam>
	public abstract class TransportControllerBase<T>
		: CloudAgentSettingsConsumer, ITransportController
		where T : CloudAgentMessage
	{
		private const string TELEMETRY_MAXIMUM_BYTES_KEY = "TransportTelemetryMaximumBytes";

		private const int DEFAULT_TELEMETRY_MAX_BYTES = 250000;

		private const string TELEMETRY_TARGET_SIZE_KEY = "TransportTelemetryTargetSize";

		private const int DEFAULT_TELEMETRY_TARGET_SIZE = 1;

		private const int MINIMUM_TELEMETRY_TARGET_SIZE = 1;

		private const int MAXIMUM_TELEMETRY_TARGET_SIZE = 4;

		private const int DEFAULT_COLLECTION_TIMEOUT_SECONDS = 60;

		private const int MAXIMUM_COLLECTION_TIMEOUT_SECONDS = 900;

		/// <summary>
		/// Gets the transport content type handled by this controller.
		/// </summary>
		/// <value>
		/// The type of the content.
		/// </value>
		public abstract string ContentType
		{
			get;
		}

		/// <summary>
		/// Gets a value indicating whether messages remain in the collection of queued messages.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance has queued messages; otherwise, <c>false</c>.
		/// </value>
		public abstract bool IsCollectionPending
		{
			get;
		}

		/// <summary>
		/// Gets the number of messages available for transport.
		/// </summary>
		/// <value>
		/// The collection size.
		/// </value>
		public abstract int CollectionSize
		{
			get;
		}

		/// <summary>
		/// Returns <c>true</c> if the controller supports collection.
		/// </summary>
		/// <value>
		///   <c>true</c> if the controller supports collection; otherwise, <c>false</c>.
		/// </value>
		protected abstract bool IsCollectionSupported { get; }

		/// <summary>
		/// Gets the transport for sending messages.
		/// </summary>
		/// <value>
		/// The transport.
		/// </value>
		protected IMessageTransport Transporter { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="TransportControllerBase{T}" /> class.
		/// </summary>
		/// <param name="transporter">Transport instance to use to send messages.</param>
		/// <exception cref="System.ArgumentNullException">transporter</exception>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		protected TransportControllerBase(IMessageTransport transporter)
		{
			if (transporter == null)
			{
				throw new ArgumentNullException("transporter");
			}

			this.Transporter = transporter;
			this.UpdateBaseSettings();
		}

		/// <summary>
		/// Gets the maximum size of the telemetry message before uploading as a file.
		/// </summary>
		/// <value>
		/// The maximum size of the telemetry.
		/// </value>
		public int TelemetryMaximumSize
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the time after which a pending collection should be sent.
		/// </summary>
		/// <value>
		/// The collection timeout.
		/// </value>
		public TimeSpan CollectionTimeout
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the target minimum message size.
		/// </summary>
		/// <value>
		/// The telemetry target bytes.
		/// </value>
		public int TelemetryTargetBytes { get; set; }

		/// <summary>
		/// Sends the message over the transport.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <exception cref="System.ArgumentNullException">message</exception>
		/// <exception cref="System.ArgumentException">Message is not a valid message for this controller.</exception>
		public void Send(CloudAgentMessage message)
		{
			this.ValidateMessageType(message);
			this.SendMessage(message as T);
		}

		/// <summary>
		/// Validates the type of the message.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <exception cref="System.ArgumentException"><c>message</c> is not a valid <typeparamref name="T" /> message and thus cannot be processed by the controller.</exception>
		protected void ValidateMessageType(CloudAgentMessage message)
		{
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}

			if (message is T)
			{
				return;
			}

			throw new ArgumentException(string.Format("Expected message of type {0} but got {1}.", typeof(T).Name, message.GetType().Name), "message");
		}

		/// <summary>
		/// Processes the specified message to ensure its payload is valid.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <exception cref="System.ArgumentNullException">message</exception>
		protected virtual void SendMessage(T message)
		{
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}

			// This takes advantage of the side-effect that will determine if a payload would make
			// the message too big.
			// This doesn't account for the pathological case of a single event being bigger than the entire message.
			var serialized = MessageSerializer.Serialize(message, shrink: false);
			if (serialized.Length > this.TelemetryMaximumSize)
			{
				this.Transporter.FileUpload(
					message,
					serialized);
			}
			else
			{
				this.Transporter.SendTelemetry(
					message,
					serialized);
			}
		}

		/// <summary>
		/// Called when Cloud Agent settings have been changed to allow the consumer to update the used settings.
		/// </summary>
		/// <param name="args">The <see cref="CloudSettingsChangedEventArgs" /> with data about the settings change.</param>
		/// <exception cref="System.ArgumentNullException">args</exception>
		protected override void OnCloudAgentSettingsChanged(CloudSettingsChangedEventArgs args)
		{
			if (args == null)
			{
				throw new ArgumentNullException("args");
			}

			if (args.AnySettingChanged(
				TELEMETRY_MAXIMUM_BYTES_KEY,
				TELEMETRY_TARGET_SIZE_KEY,
				this.GetCollectionTimeoutSecondsKey()))
			{
				this.UpdateBaseSettings();
			}

			base.OnCloudAgentSettingsChanged(args);
		}

		protected void UpdateBaseSettings()
		{
			this.TelemetryMaximumSize = CloudAgentSettings.GetValue(
				TELEMETRY_MAXIMUM_BYTES_KEY,
				DEFAULT_TELEMETRY_MAX_BYTES,
				25000,   // Anything smaller than this really deterministic value introduces too much risk.
				DEFAULT_TELEMETRY_MAX_BYTES);

			var multiple = CloudAgentSettings.GetValue(
				TELEMETRY_TARGET_SIZE_KEY,
				DEFAULT_TELEMETRY_TARGET_SIZE,
				MINIMUM_TELEMETRY_TARGET_SIZE,
				MAXIMUM_TELEMETRY_TARGET_SIZE);
			this.TelemetryTargetBytes = ComputeTargetBytes(multiple);

			this.CollectionTimeout = this.GetCollectionTimeoutSetting();
		}

		private static int ComputeTargetBytes(int multiple)
		{
			if (multiple < 1)
			{
				multiple = 1;
			}

			if (multiple > MAXIMUM_TELEMETRY_TARGET_SIZE)
			{
				multiple = MAXIMUM_TELEMETRY_TARGET_SIZE;
			}

			var target = 4000;
			switch (multiple)
			{
				case 2:
					target *= 2;
					break;
				case 3:
					target *= 3;
					break;
				case 4:
					target *= 4;
					break;
			}

			return target;
		}

		private TimeSpan GetCollectionTimeoutSetting()
		{
			if (!this.IsCollectionSupported)
			{
				// TimeSpan is a struct so it cannot be null.
				return TimeSpan.MinValue;
			}

			return TimeSpan.FromSeconds(
				CloudAgentSettings.GetValue(
					this.GetCollectionTimeoutSecondsKey(),
					DEFAULT_COLLECTION_TIMEOUT_SECONDS,
					0,
					MAXIMUM_COLLECTION_TIMEOUT_SECONDS));
		}

		private string GetCollectionTimeoutSecondsKey()
		{
			var name = this.GetType().Name;
			var suffix = "TransportController";
			if (name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase) &&
				name.Length > suffix.Length)
			{
				name = name.Substring(0, name.Length - suffix.Length);
			}

			return name + ".CollectionTimeoutSeconds";
		}

		/// <summary>
		/// Flushes all available messages in the collection through the transport.
		/// </summary>
		public virtual void Flush()
		{
		}
	}
}
