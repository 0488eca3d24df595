using System.Globalization;
using System.Linq;

namespace Framework.Common.Time.Primitives
{
  /// <summary>
  /// Implements the <see cref="IDimension" /> interface from a hard-coded set of values represented as the month names of the invariant culture.
  /// </summary>
  public class MonthPrimitive : Dimension
  {
    public MonthPrimitive()
    {
      Name = DimensionName;
      // Month runs 1 to 12 and maps to index 0 to 11. Instance values are invariant-culture names,
      // not localized ones.
      Evaluator = dateTime => Instances[dateTime.Month - 1];
    }

    public const string DimensionName = "Month";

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
          // Create the dimension instances. One per month.
          var monthNames = DateTimeFormatInfo.InvariantInfo.MonthNames;
          // MonthNames has 13 entries to allow 13-month calendars, so Length - 1 and Take keep the
          // 12 months.
          _instances = new DimensionInstance[monthNames.Length - 1];
          var i = 0;
          foreach (var month in monthNames.Take(_instances.Length))
          {
            _instances[i] = new DimensionInstance(month, i);
            i++;
          }
        }

        return _instances;
      }
    }
  }
}
