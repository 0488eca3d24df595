/*
 * Plain property bag holding one message's reassembly progress for MessageDefragmenter.
 */
using System.Collections.Generic;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Core.Transport
{
    public class MessageFragmentState : IMessageFragmentState
    {

        #region Constructors and Destructors

        /// <summary>
        /// These empty lists fail AddFragment's size check of eight, so Reset must size them first;
        /// MessageDispatcher does this when AddFragment throws, dropping that fragment.
        /// </summary>
        public MessageFragmentState()
        {
            Fragments = new List<string>();
            Sequences = new List<int>();
        }

        #endregion

        public string Id { get; set; }

        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Usage",
            "CA2227:CollectionPropertiesShouldBeReadOnly"
            )]
        public IList<string> Fragments { get; set; }

        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Usage",
            "CA2227:CollectionPropertiesShouldBeReadOnly"
            )]
        public IList<int> Sequences { get; set; }

        /// <summary>
        /// Starting at zero alongside a FinalFragmentSequence of zero, IsComplete stays false until
        /// a final fragment arrives.
        /// </summary>
        public int FragmentCount { get; set; }

        public int FinalFragmentSequence { get; set; }
    }
}
