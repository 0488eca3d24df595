// Stand-in for the maker's ValreNex.Utilities library: reports an exception that nothing caught.
// A memory dump is a Windows facility; here the request for one is only reported.
using System;
using System.Diagnostics;

namespace ValreNex.Utilities
{
    public static class UnhandledExceptionHandler
    {
        public static void EnableHandling(string name, bool isService, bool dumpMemoryOnUnhandledClrException)
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                string message = string.Format("{0}: unhandled exception{1}: {2}", name,
                    dumpMemoryOnUnhandledClrException ? " (no memory dump is written on this platform)" : string.Empty,
                    e.ExceptionObject);
                Console.Error.WriteLine(message);
                Trace.WriteLine(message);
            };
        }
    }
}
