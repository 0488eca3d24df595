/*
 * Aligns a set of waveforms on a common zero point. It first turns timestamps into cumulative
 * millisecond offsets and finds each waveform's lowest-value pair. It then takes the waveform
 * whose lowest pair lies at the greatest offset and shifts the others so that their lowest pairs
 * line up with it. Adjust runs these steps in a fixed order, because each step reads values that
 * the previous one wrote onto the shared Waveform objects. PreProcessPairs is an empty hook for
 * subclasses.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
	/// <summary>
	/// Class that bases timestamps of all waveforms from zero hour
	/// </summary>
	public class WaveformOffsetAdjuster
	{
		protected IEnumerable<Waveform> _waveforms;
		protected readonly bool _calculateOffsetOnly;

		public WaveformOffsetAdjuster(IEnumerable<Waveform> waveforms, bool calculateOffsetOnly)
		{
			_waveforms = waveforms;
			_calculateOffsetOnly = calculateOffsetOnly;
		}

		public WaveformOffsetAdjuster(IEnumerable<Waveform> waveforms) : this(waveforms, false)
		{
		}

		public virtual TimestampValuePairWithOffset Adjust()
		{
			// Returns null for a null or empty set without touching any waveform.
			if (_waveforms == null || _waveforms.Count() == 0)
			{
				return null;
			}
			CalculateOffsets();
			PreProcessPairs();
			CalculatePairWithLowestValue();
			LowestOffsetPair = FindLowestValueOffsetPair();
			ShiftWaveformOffsets();
			return LowestOffsetPair;
		}

		/// <summary>
		/// Gets the lowest value pair of the waveform whose lowest value lies at the greatest offset. This value represents the so called zero hour.
		/// </summary>
		/// <value>The lowest offset pair.</value>
		public virtual TimestampValuePairWithOffset LowestOffsetPair { get; private set; }

		protected virtual void ShiftWaveformOffsets()
		{
			// With calculateOffsetOnly the offsets and lowest pairs are still computed, but no
			// waveform is shifted.
			if (_calculateOffsetOnly)
			{
				return;
			}
			foreach (Waveform waveform in _waveforms)
			{
				long adjustment = DetermineAdjustment(waveform);
				waveform.Pairs.ForEach(pair => pair.Offset = pair.Offset + adjustment);
			}
		}

		protected virtual long DetermineAdjustment(Waveform waveform)
		{
			// LowestOffsetPair has the greatest offset, so this is that offset minus the
			// waveform's own. For example, lowest pairs at 300 ms and 500 ms get shifts of 200 and
			// 0, which puts both at 500.
			return Math.Abs(waveform.PairWithLowestValue.Offset - LowestOffsetPair.Offset);
		}

		protected virtual void CalculateOffsets()
		{
			foreach (Waveform waveform in _waveforms)
			{
				DateTime? previousTimestamp = null;
				long offset = 0;
				foreach (TimestampValuePairWithOffset pair in waveform.Pairs)
				{
					if (previousTimestamp.HasValue)
					{
						// Elapsed ticks are converted to whole milliseconds, truncated toward
						// zero, before being added. The first pair keeps whatever offset it
						// already had.
						long ellapsedMsec = TicksToMilliseconds(pair.Timestamp.Ticks - previousTimestamp.Value.Ticks);
						offset += ellapsedMsec;
						pair.Offset = offset;
					}
					previousTimestamp = pair.Timestamp;
				}
			}
		}

		protected virtual TimestampValuePairWithOffset FindLowestValueOffsetPair()
		{
			return FindLowestValueOffsetWaveform(_waveforms).PairWithLowestValue;
		}

		protected static Waveform FindLowestValueOffsetWaveform(IEnumerable<Waveform> waveforms)
		{
			return waveforms.OrderByDescending(waveform => waveform.PairWithLowestValue.Offset).FirstOrDefault();
		}

		protected virtual void CalculatePairWithLowestValue()
		{
			foreach (Waveform waveform in _waveforms)
			{
				waveform.PairWithLowestValue = waveform.Pairs.OrderBy(pair => pair.Value).FirstOrDefault();
			}
		}

		protected virtual void PreProcessPairs()
		{
		}

		private static long TicksToMilliseconds(long ticks)
		{
			return (long) (ticks/(double) TimeSpan.TicksPerMillisecond);
		}
	}
}
