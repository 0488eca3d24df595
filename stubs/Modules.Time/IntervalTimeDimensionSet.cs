// Stand-in for the maker's Modules.Time library: the set of interval time dimensions. No member of it is
// called by the product's code here.
namespace Modules.Time
{
    public interface IIntervalTimeDimensionSet
    {
    }

    public class IntervalTimeDimensionSet : IIntervalTimeDimensionSet
    {
    }
}
