// Stand-in for the maker's ValreNex.SystemLog library: the category a log entry is filed under.
namespace ValreNex.SystemLog
{
    public enum LogCategory
    {
        ServiceError,
        EEMFormattedReport,
        Application,
        CloudAgent,
        PmeHsp,
        Normal,
        Supporting
    }
}
