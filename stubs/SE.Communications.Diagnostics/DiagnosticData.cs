// Stand-in for the maker's SE.Communications.Diagnostics library: one table of diagnostic values (a group name,
// its column headers and its rows of text), as a diagnostic server hands it out.
using System.Collections.Generic;

namespace SE.Communications.Diagnostics
{
    public class DiagnosticData
    {
        /// <summary>Name of the table.</summary>
        public string GroupName { get; set; }

        /// <summary>Column headers.</summary>
        public IList<string> Header { get; set; } = new List<string>();

        /// <summary>Rows, each holding one text per column.</summary>
        public IList<IList<string>> Data { get; set; } = new List<IList<string>>();
    }
}
