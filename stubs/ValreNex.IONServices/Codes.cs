// Stand-in for the maker's ValreNex.IONServices library: the quality, status and error codes a reading carries.
namespace ValreNex.IONServices
{
    /// <summary>
    /// How trustworthy a reading is (OPC quality bits). Good and QualityGood, Bad and QualityBad, Uncertain and
    /// QualityUncertain are the same codes under two names; Local is a good value set locally (an override), which
    /// is not QualityGood. A reading whose quality is not known yet has the value -1 (Unknown).
    /// </summary>
    public enum QualityCode
    {
        Unknown = -1,
        QualityBad = 0x00,
        Bad = QualityBad,
        QualityUncertain = 0x40,
        Uncertain = QualityUncertain,
        QualityGood = 0xC0,
        Good = QualityGood,
        Local = 0xD8,
    }

    /// <summary>
    /// The operating status a source reports with a reading: zero (Good, also named GoodNonSpecific) means in
    /// normal operation; every positive code is a departure from it (NA: no status available).
    /// </summary>
    public enum StatusCode
    {
        Good = 0,
        GoodNonSpecific = Good,
        NA = 1,
        Bypassed = 2,
        BypassedNonZero = 3,
        Blocked = 4,
        AnyMaintenance = 5,
    }

    /// <summary>An error a reading of uncertain quality carries as its value instead of a measured value.</summary>
    public enum ErrorCode
    {
        None = 0,
        CommunicationFailure = 1,
        SourceBeingDisabled = 2,
    }
}
