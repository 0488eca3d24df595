/*
 * Calendar units for grouping times, numbered implicitly from Minutes as zero.
 */
namespace Framework.Interfaces.Time
{
    public enum GroupingDimension
    {
        Minutes,
        Hours,
        Days,
        Weeks,
        Months,
        Years
    }
}
