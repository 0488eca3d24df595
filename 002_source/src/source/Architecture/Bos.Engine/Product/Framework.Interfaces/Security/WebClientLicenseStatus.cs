namespace Framework.Interfaces.Security
{
    public enum WebClientLicenseStatus
    {
        Unknown = 0,

        Okay = 1,

        Insufficient = 2,

        NoneAvailable = 3,

        NotRegistered = 4,

        LicensingInfoNotAvailable = 5
    }
}
