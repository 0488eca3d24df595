// Stand-in for the maker's ValreNex.SystemLog library: the priorities of a log entry, lowest first.
namespace ValreNex.SystemLog
{
    public enum LogPriority
    {
        DiagnosticSuccess = 100,
        Debug = 105,
        DiagnosticEvent = 110,
        InformationSuccess = 200,
        Routine = 205,
        Informational = 210,
        Info = 215,
        InformationalEvent = 220,
        /// <summary>A service's progress through its work (starting, back-filling, ready).</summary>
        Status = 230,
        Warning = 300,
        WarningEvent = 310,
        Error = 400,
        ERROR = Error,
        ErrorEvent = 410,
        ErrorCritical = 500,
        CriticalError = 510,
        Critical = 520,
        Alert = 530,
        /// <summary>An entry for the maker's support only; logged at the highest level here.</summary>
        Confidential = 540
    }
}
