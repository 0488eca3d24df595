namespace DraveDex.Cloud.Core.Transport
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using DraveDex.Cloud.Core.Models;

	/// <summary>
	/// Provides a message splitter implementation for <see cref="CloudWaveformMessage" /> that separates payload items into separate messages.
	/// </summary>
	public class WaveformMessagePayloadSplitter
		: MessagePayloadSplitterBase<CloudWaveformMessage, WaveformPayload>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WaveformMessagePayloadSplitter"/> class.
		/// </summary>
		public WaveformMessagePayloadSplitter()
			: base(10)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WaveformMessagePayloadSplitter"/> class.
		/// </summary>
		/// <param name="correlationId">Amqp correlation identifier to join sequence of events.</param>
		/// <param name="triggerAction">Remote address for command response events.</param>
		/// <exception cref="System.ArgumentNullException">message</exception>
		public WaveformMessagePayloadSplitter(string correlationId, string triggerAction)
			: base(10, correlationId, triggerAction)
		{
		}

		/// <summary>
		/// Adds the payload item to a message.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="payloadItem">The payload item.</param>
		/// <returns>
		/// A message after adding the specified payload item.
		/// </returns>
		/// <exception cref="System.ArgumentNullException">message
		/// or
		/// payloadItem</exception>
		protected override CloudWaveformMessage AddPayload(CloudWaveformMessage message, WaveformPayload payloadItem)
		{
			// Payloads are appended to the given message itself, and that same instance is
			// returned.
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}

			if (payloadItem == null)
			{
				throw new ArgumentNullException("payloadItem");
			}

			// A message that arrives with a null list gets a new one, so the first payload can be
			// added.
			if (message.Payload == null)
			{
				message.Payload = new List<WaveformPayload>();
			}

			message.Payload.Add(payloadItem);
			return message;
		}

		/// <summary>
		/// Iterates over the payloadset in a message.
		/// </summary>
		/// <param name="input">The message.</param>
		/// <returns>
		/// A collection of payload items from the message.
		/// </returns>
		/// <exception cref="System.ArgumentNullException">input</exception>
		protected override IEnumerable<WaveformPayload> IteratePayloads(CloudWaveformMessage input)
		{
			if (input == null)
			{
				throw new ArgumentNullException("input");
			}

			// Returns the message's own list, which may be null.
			return input.Payload;
		}

		/// <summary>
		/// Gets the item count in the current message.
		/// </summary>
		/// <param name="input">The message.</param>
		/// <returns>
		/// The count of stream readings.
		/// </returns>
		/// <exception cref="System.ArgumentNullException">input</exception>
		protected override int GetCurrentItemCount(CloudWaveformMessage input)
		{
			if (input == null)
			{
				throw new ArgumentNullException("input");
			}

			// Counts payload entries, not the readings inside them. A null list counts as zero.
			if (input.Payload == null)
			{
				return 0;
			}
			return input.Payload.Count;
		}
	}
}
