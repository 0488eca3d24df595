using System;
using System.Linq;
using System.Text;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Core.Transport
{
    /// <summary>
    ///     Defragmenter that merges <see cref="CloudFragmentMessage" /> messages back to their original serialized form.
    /// </summary>
    /// <remarks>
    ///     The methods in this type use context stored on the runtime state to merge fragments back together. Because it
    ///     is a runtime value, the caller is responsible for ensuring it is persisted.
    /// </remarks>
    public static class MessageDefragmenter
    {
        #region Constants and Fields

        /// <summary>
        /// Upper bound on fragments per message. Reset sizes both arrays to exactly this, and
        /// AddFragment refuses state of any other size.
        /// </summary>
        private const int FRAGMENT_ARRAY_SIZE = 8;

        #endregion

        #region Methods

        /// <summary>
        /// Returns true only when this fragment completes the message. Duplicates and blank ids
        /// return false, while a full or un-Reset state throws.
        /// </summary>
        public static bool AddFragment(this IMessageFragmentState state, CloudFragmentMessage fragmentMessage)
        {
            if (state == null)
                throw new ArgumentNullException(nameof(state));

            if (fragmentMessage == null)
                throw new ArgumentNullException(nameof(fragmentMessage));

            if (fragmentMessage.Sequence < 0)
                throw new ArgumentException("Sequence value cannot be less than zero.", nameof(fragmentMessage));

            // This is checked before the id comparison, so a full state throws even for a fragment
            // of a different message.
            if (state.FragmentCount >= FRAGMENT_ARRAY_SIZE)
                throw new InvalidOperationException($"Fragment count limit ({FRAGMENT_ARRAY_SIZE}) exceeded.");

            // A freshly constructed MessageFragmentState has empty lists and fails here until
            // Reset is called.
            if (state.Fragments?.Count != FRAGMENT_ARRAY_SIZE)
                throw new InvalidOperationException("Fragments list is not initialized. The Reset method must be called.");

            if (state.Sequences?.Count != FRAGMENT_ARRAY_SIZE)
                throw new InvalidOperationException("Sequences list is not initialized. The Reset method must be called.");

            if (!ValidateFragmentId(state, fragmentMessage))
                return false;

            // If fragment sequences match, we will ignore the message
            if (state.FragmentCount > 0 && state.Sequences.Contains(fragmentMessage.Sequence))
                return false;

            // Note: this works because state.FragmentCount tracks everything we've ever stored
            state.Fragments[state.FragmentCount] = fragmentMessage.Data;
            // Slots fill in arrival order. The sequence is kept in the matching slot so GetData
            // can restore the order.
            state.Sequences[state.FragmentCount] = fragmentMessage.Sequence;

            // Completion needs FragmentCount to equal FinalFragmentSequence + 1. For example,
            // final sequence 2 needs three stored fragments.
            if (fragmentMessage.IsFinal)
                state.FinalFragmentSequence = fragmentMessage.Sequence;

            state.FragmentCount++;

            return state.IsComplete();
        }

        /// <summary>
        /// A blank id discards all partial data. A different id restarts collection with this
        /// fragment as the first of the new message.
        /// </summary>
        private static bool ValidateFragmentId(this IMessageFragmentState state, CloudFragmentMessage fragmentMessage)
        {
            if (string.IsNullOrWhiteSpace(fragmentMessage.MessageId))
            {
                // Ignore invalid Id
                state.Reset();
                return false;
            }

            if (state.FragmentCount == 0)
            {
                state.Id = fragmentMessage.MessageId;
            }
            else if (state.Id != fragmentMessage.MessageId)
            {
                // Fragments came in fragmented
                state.Reset();
                state.Id = fragmentMessage.MessageId;
            }

            return true;
        }

        /// <summary>
        ///     Determines whether all of the packets for a fragmented message have beeen received.
        /// </summary>
        /// <param name="state">State the contains the collection of fragment data</param>
        /// <returns>True if the <see cref="CloudFragmentMessage" /> received successfully.</returns>
        public static bool IsComplete(this IMessageFragmentState state)
        {
            if (state == null)
                throw new ArgumentNullException(nameof(state));

            // This checks only the count against the final sequence, not which sequences arrived.
            // GetData catches gaps.
            return (state.Fragments != null)
                   && (state.Sequences != null)
                   && (state.FinalFragmentSequence >= 0)
                   && (state.FragmentCount == state.FinalFragmentSequence + 1);
        }

        /// <summary>
        ///     Gets the data that was in the original message after it is reconstructed.
        /// </summary>
        /// <param name="state">State the contains the collection of fragment data</param>
        /// <returns>String containing the original, serialized data; null if some fragments were missing.</returns>
        public static string GetData(this IMessageFragmentState state)
        {
            if (state == null)
                throw new ArgumentNullException(nameof(state));

            if (!state.IsComplete())
                return null;            

            // Only the final fragment can be less than the maximum length so, in aggregate, it must be a smaller value
            // than full length.
            var length = 0;
            for (var i = 0; i < state.FragmentCount; i++)
                length += state.Fragments[i].Length;

            // Precreate the space so there are no memory allocation issues.
            var result = new StringBuilder(length);

            // Add all of the fragments back in the order they came in.
            var fragments = 0;
            // For each expected sequence 0..count-1, scan all eight slots. Empty slots hold -1 and
            // never match, and an out-of-range sequence leaves the total short, so null is
            // returned.
            for (var i = 0; i < state.FragmentCount; i++)
            {
                for (var j = 0; j < FRAGMENT_ARRAY_SIZE; j++)
                {
                    if (state.Sequences[j] != i)
                        continue;

                    result.Append(state.Fragments[j]);
                    fragments++;
                }
            }

            // Make sure we did not miss a merge or otherwise come up short
            return (fragments != state.FragmentCount) ? null : result.ToString();
        }

        /// <summary>
        /// Reinitializes the defragmenter. 
        /// </summary>
        /// <param name="state">State the contains the collection of fragment data</param>
        public static IMessageFragmentState Reset(this IMessageFragmentState state)
        {
            if (state == null)
                throw new ArgumentNullException(nameof(state));

            state.Id = string.Empty;
            state.Fragments = new string[FRAGMENT_ARRAY_SIZE];
            // -1 marks an unused slot, since AddFragment rejects negative sequences.
            state.Sequences = Enumerable.Repeat(-1, FRAGMENT_ARRAY_SIZE).ToArray();
            state.FragmentCount = 0;
            state.FinalFragmentSequence = -1;

            return state;
        }

        #endregion
    }
}
