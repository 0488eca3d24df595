namespace DraveDex.Cloud.Core.Transport
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using DraveDex.Cloud.Core.Models;

	/// <summary>
	/// Provides a utility for computing the approximate size of the time-series data messages.
	/// </summary>
	/// <remarks>
	/// <para>This class computes approximate message sizes based on the size of an empty message and the currently
	/// configured payload values.</para>
	/// </remarks>
	public class TimeSeriesSizeEstimator
	{
		/// <summary>
		/// Serialized length of a message with no payloads. The sequence number is Int32.MaxValue
		/// so the widest sequence value is included.
		/// </summary>
		private readonly int _messageOverhead;
		private readonly int _perPayloadOverhead;
		private readonly int _perReadingOverhead;

		private const double DEFAULT_MAXIMUM_READING_VALUE = 123456789.1234;

		private const double READING_SEED_VALUE = 0;

		/// <summary>
		/// Initializes a new instance of the <see cref="TimeSeriesSizeEstimator" /> class.
		/// </summary>
		public TimeSeriesSizeEstimator()
		{
			// Because the serialized message has variable length, this uses an empty payload and empty reading to
			// capture the serialized length of the message along with some required fields so that the serialized
			// length doesn't require reserializing after every attempted add. This means that the maximum length
			// is an approximation. From the experience of debugging the code in some cases the estimator gets slightly
			// better results than the documentation suggests and actually fills the data message to the hard limit.

			// The zero sizes below are important because they generate the overall length of serialized empty
			// payload items and readings.  We then compare the estimated message sizes deltas to this seed
			// baseline.

			var message = new CloudDataMessage
			{
				SequenceSet = TransportSettings.GenerateDataMessageSequenceSet(),
				Sequence = Int32.MaxValue,
			};

			this._messageOverhead = MessageSerializer.Serialize(message).Length;

			var payload = new TimeSeriesPayload
			{
				Tag = string.Empty
			};
			message.Payload.Add(payload);

			var notPayloadLength = MessageSerializer.Serialize(message).Length;

			// The extra byte keeps each payload estimate at least one byte high. For example, an
			// empty payload adding 30 bytes is charged 31.
			this._perPayloadOverhead = notPayloadLength - this._messageOverhead + 1;

			var reading = new TimeSeriesReading(
				DateTime.UtcNow,
				READING_SEED_VALUE);
			payload.Readings.Add(reading);

			// Same one-byte margin per reading, measured against the message that already holds
			// one empty payload.
			this._perReadingOverhead = MessageSerializer.Serialize(message).Length - notPayloadLength + 1;
		}

		/// <summary>
		/// Estimates the size of the serialized message including the specified payloads.
		/// </summary>
		/// <param name="payloads">A collection of <see cref="TimeSeriesPayload" /> for evaluation.</param>
		/// <returns>An approximation of the overall size of serialized message assuming a default maximum reading value.</returns>
		public int EstimateMessageSize(IEnumerable<TimeSeriesPayload> payloads)
		{
			return this.EstimateMessageSize(payloads, DEFAULT_MAXIMUM_READING_VALUE);
		}

		/// <summary>
		/// Estimates the size of the serialized message including the specified payloads with a compensation for the largest possible reading.
		/// </summary>
		/// <param name="payloads">A collection of <see cref="TimeSeriesPayload" /> for evaluation.</param>
		/// <param name="maximumReadingValue">The maximum size reading value expected in the stream.</param>
		/// <returns>An approximation of the overall size of serialized message based on the currently configured payloads.</returns>
		public int EstimateMessageSize(IEnumerable<TimeSeriesPayload> payloads, double maximumReadingValue)
		{
			// A null collection makes Sum throw. Null items inside it count as zero.
			return this._messageOverhead +
				payloads.Sum(p => this.EstimatePayloadSize(p, maximumReadingValue));
		}

		private int EstimatePayloadSize(TimeSeriesPayload payload, double maximumReadingValue)
		{
			if (payload == null)
			{
				return 0;
			}

			// Extra width of the largest value over the seed value. For example, if the seed
			// serializes to 3 bytes and the maximum to 16, each reading is charged 14 more bytes.
			var oneByteReading = GetSerializedLength(maximumReadingValue) - GetSerializedLength(READING_SEED_VALUE) + 1;

			// Every reading is assumed to be as wide as the maximum value, so the result errs high
			// for smaller readings.
			return payload.Tag.Length +
				this._perPayloadOverhead +
				payload.Readings.Count *
				(this._perReadingOverhead + oneByteReading);
		}

		private static int GetSerializedLength(double value)
		{
			return MessageSerializer.Serialize(ModelExtensions.FormatValue(value)).Length;
		}

		/// <summary>
		/// Evaluates the value and adjusts the <paramref name="largest" /> value if the value is larger.
		/// </summary>
		/// <param name="largest">The reference for the value that must be replaced if a larger output size is found.</param>
		/// <param name="value">The value expected to be the largest output.</param>
		[SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", MessageId = "0#")]
		public static void TrackLargestReading(ref double largest, double value)
		{
			// Stores the negated magnitude, because a minus sign makes a value's serialized form
			// one character longer than the positive value.
			var maxValue = Math.Max(Math.Abs(largest), Math.Abs(value));
			largest = (maxValue * -1);
		}

		/// <summary>
		/// Evaluates the value of the reading and adjusts the <paramref name="largest" /> value if the value is larger.
		/// </summary>
		/// <param name="largest">The reference for the value that must be replaced if a larger output size is found.</param>
		/// <param name="reading">The value expected to be the largest output.</param>
		[SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", MessageId = "0#")]
		public static void TrackLargestReading(ref double largest, TimeSeriesReading reading)
		{
			if (reading == null)
			{
				return;
			}

			// Only double and float values are tracked. Other value types leave the largest value
			// unchanged.
			if (reading.Value is double || reading.Value is float)
			{
				TrackLargestReading(ref largest, Convert.ToDouble(reading.Value));
			}
		}

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String" /> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			return string.Format(
				"Time Series Estimator: Message={0}; Payload={1}; Reading={2}",
				this._messageOverhead,
				this._perPayloadOverhead,
				this._perReadingOverhead);
		}
	}
}
