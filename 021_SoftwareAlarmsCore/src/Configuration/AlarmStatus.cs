/*
 * Defines the four alarm states; Inactive is zero, so a default-initialized status reads as
 * Inactive.
 */
using ValreNex.IONServices.Common.Calculations;
using ValreNex.SystemLog;
using SE.IONServices.DataProcessor;
using SE.IONServices.DataProcessor.Data;
using SoftwareAlarms.Core.Data;


namespace SoftwareAlarms.Core.Configuration
{
    public enum AlarmStatus
    {
        Inactive = 0,
        PickUpDelay,
        Active,
        DropoutDelay
    }
}
