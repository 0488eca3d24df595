/*
 * Locates a drop and a later recovery in each waveform and gives every sample a time offset.
 * CalculateOffsets stores on each pair the running tick distance from its waveform's first pair.
 * PreProcessPairs scans each waveform for a window of WaveformDropSampleSize consecutive samples
 * whose fall from highest to lowest reaches WaveformDropPercentage and is followed by a rise. From
 * the reference waveform's values before its drop it derives a recovery target, then finds in
 * every waveform the first pair after its low point that reaches that target. The window filter
 * compares Offset values, so it depends on offsets having been calculated first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
   public class UpsWaveformOffsetAdjuster : WaveformOffsetAdjuster
   {
      public double WaveformDropPercentage { get; set; }

      public int WaveformDropSampleSize { get; set; }

      public double RecoveryValueMultiplier { get; set; }

      /// <summary>
      /// calculateOffsetOnly goes straight to the base; the one-argument constructor passes false.
      /// </summary>
      public UpsWaveformOffsetAdjuster(IEnumerable<Waveform> waveforms, bool calculateOffsetOnly)
         : base(waveforms, calculateOffsetOnly)
      {
      }

      public UpsWaveformOffsetAdjuster(IEnumerable<Waveform> waveforms)
         : this(waveforms, false)
      {
      }

      /// <summary>
      /// Since differences accumulate, each offset equals the pair's timestamp minus the first
      /// timestamp, and the first pair's Offset is left untouched. For timestamps at 0, 1 ms and 3
      /// ms, the second and third pairs get 10,000 and 30,000 ticks.
      /// </summary>
      protected override void CalculateOffsets()
      {
         foreach (var waveform in _waveforms)
         {
            DateTime? previousTimestampWithOffset = null;
            long currentOffset = 0;

            foreach (var timestampValuePair in waveform.Pairs)
            {
               if (previousTimestampWithOffset != null)
               {
                  long difference = timestampValuePair.Timestamp.Ticks - previousTimestampWithOffset.Value.Ticks;

                  currentOffset = currentOffset + difference;

                  timestampValuePair.Offset = currentOffset;
               }

               previousTimestampWithOffset = timestampValuePair.Timestamp;
            }
         }
      }
   
      /// <summary>
      /// Every waveform gets its drop flag and its low and high pairs. SamplePairs is kept only
      /// when a drop was found and is null otherwise.
      /// </summary>
      protected override void PreProcessPairs()
      {
         foreach (var waveform in _waveforms)
         {
            TimestampValuePairWithOffset lowPoint = null, highPoint = null;
            List<TimestampValuePairWithOffset> samplingPairs = null;

            waveform.DropFound = GetWaveformDropPairs(waveform, WaveformDropPercentage, WaveformDropSampleSize, out lowPoint, out highPoint, out samplingPairs);
            waveform.PairWithHighestValue = highPoint;
            waveform.PairWithLowestValue = lowPoint;
            waveform.SamplePairs = waveform.DropFound ? samplingPairs : null;
         }

         // At least one waveform must be marked as reference, or First throws. When several are
         // marked, the first one is used.
         var refWaveform = _waveforms.Where(waveform => waveform.IsReferenceWaveform).First();

         // Without a drop in the reference waveform, no recovery fields are set on any waveform.
         if (refWaveform.DropFound)
         {
            refWaveform.RecoveryTarget = GetRecoveryTargetValue(refWaveform, refWaveform.PairWithLowestValue, refWaveform.PairWithHighestValue, RecoveryValueMultiplier);
            refWaveform.RecoveryPair = GetPairInWaveform(refWaveform, refWaveform.RecoveryTarget, refWaveform.PairWithLowestValue);
            refWaveform.RecoveryFound = refWaveform.RecoveryPair != null;

            var otherWaveforms = _waveforms.Where(waveform => !waveform.IsReferenceWaveform).ToList();

            // Other waveforms share the reference target but search after their own lowest pair.
            // That pair is the window low when their drop was found, and their overall minimum
            // otherwise.
            otherWaveforms.ForEach(w => w.RecoveryTarget = refWaveform.RecoveryTarget);
            otherWaveforms.ForEach(w => w.RecoveryPair = GetPairInWaveform(w, w.RecoveryTarget, w.PairWithLowestValue));
            otherWaveforms.ForEach(w => w.RecoveryFound = w.RecoveryPair != null);
         }
      }

      /// <summary>
      /// An empty body, so calling this step does nothing for this adjuster; the low points come
      /// from PreProcessPairs.
      /// </summary>
      protected override void CalculatePairWithLowestValue()
      {
      }

      /// <summary>
      /// The outputs start as the overall lowest and highest pairs and the full pair list, and are
      /// kept when no drop is found. An empty pair list makes First throw.
      /// </summary>
      private static bool GetWaveformDropPairs(Waveform waveform, double dropPercentageTarget, int sampleSize, out TimestampValuePairWithOffset lowPoint, out TimestampValuePairWithOffset highPoint, out List<TimestampValuePairWithOffset> samplePairs)
      {
         TimestampValuePairWithOffset tmpLowest = null, tmpHighest = null;
         List<TimestampValuePairWithOffset> tmpSamplePairs = null;

         TimestampValuePairWithOffset lowestPoint = waveform.Pairs.OrderBy(pair => pair.Value).First(), highestPoint = waveform.Pairs.OrderByDescending(pair => pair.Value).First();
         List<TimestampValuePairWithOffset> samplingPoints = waveform.Pairs;
         lowPoint = lowestPoint;
         highPoint = highestPoint;
         samplePairs = samplingPoints;

         if (dropPercentageTarget <= 0) { return false; }
         if (sampleSize < 2 || sampleSize > waveform.Pairs.Count) { return false; }

         bool foundDrop = false;
         for (int index = 0; index < waveform.Pairs.Count; index++)
         {
            // For example, with 10 pairs and a sample size of 4, index 0 covers pairs 0 to 3 and
            // checks pair 4 for a rise.
            int sampleEndIndex = index + sampleSize - 1 < waveform.Pairs.Count ? index + sampleSize - 1 : waveform.Pairs.Count - 1;

            TimestampValuePairWithOffset firstSamplingPair = waveform.Pairs[index];
            TimestampValuePairWithOffset lastSamplingPair = waveform.Pairs[sampleEndIndex];

            tmpSamplePairs = waveform.Pairs.Where(pair => pair.Offset >= firstSamplingPair.Offset && pair.Offset <= lastSamplingPair.Offset).ToList();

            tmpLowest = tmpSamplePairs.OrderBy(pair => pair.Value).First();
            tmpHighest = tmpSamplePairs.OrderByDescending(pair => pair.Value).First();

            // Windows whose highest value is not positive are skipped, because the percentage
            // divides by that value.
            if (tmpHighest.Value <= 0) { continue; }
            // A window that reaches the last pair ends the search, since no following pair exists
            // to show the rise.
            if (sampleEndIndex + 1 >= waveform.Pairs.Count) { break; }

            // A high of 12 and a low of 9 give 25 percent. With a target of 20 and the next pair
            // above 9, a drop is found.
            double localDropPercentage = (tmpHighest.Value - tmpLowest.Value) / tmpHighest.Value * 100;

            foundDrop = localDropPercentage >= dropPercentageTarget && waveform.Pairs[sampleEndIndex + 1].Value > tmpLowest.Value;
            if (foundDrop) { break; }
         }

         lowPoint = foundDrop ? tmpLowest : lowestPoint;
         highPoint = foundDrop ? tmpHighest : highestPoint;
         samplePairs = foundDrop ? tmpSamplePairs : samplingPoints;

         return foundDrop;
      }

      /// <summary>
      /// Returns the first pair, in list order, that is strictly later than startPair and whose
      /// value is at least valueToSearch. Returns null when no pair qualifies.
      /// </summary>
      private static TimestampValuePairWithOffset GetPairInWaveform(Waveform waveform, double valueToSearch, TimestampValuePairWithOffset startPair)
      {
         TimestampValuePairWithOffset result = null;

         var foundPairs = waveform.Pairs.Where(w => w.Timestamp > startPair.Timestamp && w.Value >= valueToSearch);

         if (foundPairs.Count() > 0)
         {
            result = foundPairs.First();
         }

         return result;
      }

      /// <summary>
      /// Averages the values strictly before the drop low and scales the average. Values 12, 12 and
      /// 11 with a factor of 0.95 give 11.67 × 0.95 ≈ 11.08. With no earlier pair the target is 0,
      /// which any later non-negative value meets.
      /// </summary>
      private static double GetRecoveryTargetValue(Waveform waveform, TimestampValuePairWithOffset dropLowPair, TimestampValuePairWithOffset dropHighPair, double recoverMultiplyingFactor)
      {
         double recoveryTargetValue = 0;

         var pairs = waveform.Pairs.Where(w => w.Timestamp < dropLowPair.Timestamp).ToList();

         if (pairs.Any())
         {
            recoveryTargetValue = pairs.Select(pair => pair.Value).Average() * recoverMultiplyingFactor;
         }

         return recoveryTargetValue;
      }
   }
}
