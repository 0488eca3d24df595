using System.Diagnostics.CodeAnalysis;

namespace Framework.Common.Time.Primitives
{
  /// <summary>
  /// Day of the year.
  /// </summary>
  [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Dayof", Justification = "Existing code. Difficult to rename now.")]
  public class DayofYearPrimitive : Dimension
  {
    public DayofYearPrimitive()
    {
      Name = DimensionName;
      // DayOfYear runs 1 to 366, so index DayOfYear - 1 always fits the 366-entry array. In a
      // non-leap year the last instance is never hit.
      Evaluator = dateTime => Instances[dateTime.DayOfYear - 1];
    }

    public const string DimensionName = "Day of Year";

    /// <summary>
    /// <para>Gets the dimension's set of instances.</para>
    /// </summary>
    /// <value></value>
    private DimensionInstance[] _instances;

    public override DimensionInstance[] Instances
    {
      get
      {
        if (_instances == null)
        {
          // Create a list of instances representing 365 days, except for every 4th year it is 366 days which happens to be the upper bounds of GetDayOfYear
          _instances = new DimensionInstance[366];
          for (var i = 0; i < _instances.Length; i++)
          {
            _instances[i] = new DimensionInstance(i + 1, i);
          }
        }

        return _instances;
      }
    }
  }
}
