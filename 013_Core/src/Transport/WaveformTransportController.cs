namespace DraveDex.Cloud.Core.Transport
{
	using DraveDex.Cloud.Core.Models;

	/// <summary>
	/// Provides a transport controller implementation for <see cref="CloudWaveformMessage" /> messages.
	/// </summary>
	/// <seealso cref="TransportControllerBase{T}" />
	public class WaveformTransportController
		: DataMessageTransportController<CloudWaveformMessage>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WaveformTransportController"/> class.
		/// </summary>
		/// <param name="transporter">The transport mechanism used for the controller.</param>
		public WaveformTransportController(IMessageTransport transporter)
			: base(transporter)
		{
		}

		/// <summary>
		/// Gets the transport content type handled by this controller.
		/// </summary>
		/// <value>
		/// The type of the content.
		/// </value>
		public override string ContentType
		{
			get
			{
				// Constant for every instance. Anything routing messages to this controller must
				// use the same spelling.
				return "Waveform";
			}
		}

		/// <summary>
		/// Returns <c>true</c> if the controller supports collection.
		/// </summary>
		/// <value>
		///   <c>true</c> if the controller supports collection; otherwise, <c>false</c>.
		/// </value>
		protected override bool IsCollectionSupported
		{
			get
			{
				// Always false for waveform messages, whatever the base class supports.
				return false;
			}
		}
	}
}
