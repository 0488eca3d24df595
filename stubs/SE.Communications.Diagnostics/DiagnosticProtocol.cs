// Stand-in for the maker's SE.Communications.Diagnostics library: what server and client say over TCP. The client
// sends one line of JSON {"Client":name,"Request":"GetDiagnosticData"}; the server answers one line of JSON
// {"Server":name,"Diagnostics":[DiagnosticData...]} or {"Server":name,"Error":message} and closes the connection.
using System.Collections.Generic;
using System.Text;

namespace SE.Communications.Diagnostics
{
    internal static class DiagnosticProtocol
    {
        public const string GetDiagnosticDataRequest = "GetDiagnosticData";

        public static readonly Encoding Encoding = new UTF8Encoding(false);

        internal class RequestMessage
        {
            public string Client { get; set; }

            public string Request { get; set; }
        }

        internal class ResponseMessage
        {
            public string Server { get; set; }

            public string Error { get; set; }

            public List<DiagnosticData> Diagnostics { get; set; }
        }
    }
}
