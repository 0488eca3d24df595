// Stand-in for the maker's ValreNex.SystemLog library: the priorities of a log entry, lowest first.
namespace ValreNex.SystemLog
{
    public enum LogPriority
    {
        DiagnosticSuccess = 100,
        InformationSuccess = 200,
        Informational = 210,
        Warning = 300,
        Error = 400,
        ErrorCritical = 500,
        CriticalError = 510
    }
}
