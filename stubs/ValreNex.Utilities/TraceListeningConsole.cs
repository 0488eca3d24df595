// Stand-in for the maker's ValreNex.Utilities library: a console that also shows what is traced.
using System.Diagnostics;

namespace ValreNex.Utilities
{
    public class TraceListeningConsole : ConsoleTraceListener
    {
    }
}
