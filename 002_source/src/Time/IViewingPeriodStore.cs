/*
 * Supplies the stored viewing periods as a sequence of date lists.
 */
namespace Framework.Interfaces.Time
{
    using System.Collections.Generic;

    public interface IViewingPeriodStore
    {
        IEnumerable<ViewingPeriodDateList> GetViewingPeriods();
    }
}
