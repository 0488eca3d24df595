/*
 * Defines three enumerations whose members carry explicit numbers, so each name keeps its value
 * even if members are reordered.
 */
namespace ActBrickDotNetWrapper
{
    public enum EnumShortCodeActionType
    {
        /// <summary>
        /// Zero is also the value any unassigned field of this enum holds.
        /// </summary>
        SCNotSet = 0,
        SCActivate = 1,
        SCReturn = 2,
        SCRepair = 3
    }

    public enum EnumSwLicUriType
    {
        MainPage = 0,
        AccountCreationPage = 1,
        PlRegistrationPageShort = 2,
        PlRegistrationPageLong = 3,
        MobileDeviceActivationPage = 4
    }

    public enum EnumReturnReasonType
    {
        Return = 0,
        Rehost = 1,
        Update = 2,
        Upgrade = 3,
        Renew = 4

    }


}
