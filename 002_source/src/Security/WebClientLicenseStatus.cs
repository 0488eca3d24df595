/*
 * Gives license statuses explicit values from 0 to 11. Unknown is 0 and is therefore the default
 * of an unassigned status.
 */
namespace Framework.Interfaces.Security
{
    public enum WebClientLicenseStatus
    {
        Unknown = 0,

        Okay = 1,

        Insufficient = 2,

        NoneAvailable = 3,

        NotRegistered = 4,

        LicensingInfoNotAvailable = 5,

        Licensed = 6,

        Unlicensed = 7,

        Registered = 8,

        LicenseUnavailable = 9,

        OperationFailed = 10,

        FirstTimeUse = 11
    }
}
