/*
 * Declares the operations of a store of triples: adding and removing single triples or whole
 * collections, matching patterns, grouping triples by resource, and clearing the store, alongside
 * a settable Model string.
 */
using System.Collections.Generic;

namespace Framework.Interfaces.Metadata.TripleStore
{
    /// <summary>
    /// Interface for a triple store
    /// </summary>
    public interface ITripleStore
        {
            string Model { get; set; }

            void Add(Triple triple);
            void AddRange(TripleCollection triples);
            void Remove(Triple triple);
            void ChangeModel(string modelTo, TripleCollection patterns);
            void RemoveRange(TripleCollection triples);
            /// <summary>
            /// The argument is a single triple used as a pattern, and the result is a collection.
            /// </summary>
            TripleCollection FindPattern(Triple pattern);
            TripleCollection FindPatterns(TripleCollection patterns);
            IDictionary<Resource, TripleCollection> GetResourceMap ();
            void RemoveAll();
        }
}
