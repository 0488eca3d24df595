/*
 * Plain snapshot returned by CloudConnectionDiagnostics.GetDiagnostic. Its setters are public, but
 * assigning them changes only this copy, not the shared state.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace DraveDex.Cloud.Core.Diagnostics
{
    public class ConnectionDiagnostic
    {
        public bool Connected { get; set; }
        public String Reason { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "UTC")]
        public DateTime LastUpdateUTC { get; set; }
    }
}
