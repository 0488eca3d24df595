namespace DraveDex.Cloud.Core.Models
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// The state of the fragmented message assembly
    /// </summary>
    public interface IMessageFragmentState
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        string Id { get; set; }

        /// <summary>
        /// Gets or sets the collection of fragments.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        IList<string> Fragments { get; set; }

        /// <summary>
        /// Gets or sets the sequences.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        IList<int> Sequences { get; set; }

        /// <summary>
        /// Gets or sets the count of fragments.
        /// </summary>
        int FragmentCount { get; set; }

        /// <summary>
        /// Gets or sets the final fragment sequence.
        /// If the value is 0, then the final sequence has not been received
        /// </summary>
        /// <value>The final fragment sequence.</value>
        int FinalFragmentSequence { get; set; }
    }
}
