using System;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;

namespace Framework.Common.Time.Primitives
{
  /// <summary>
  /// The week per year.
  /// </summary>
  [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Weekof", Justification="Existing code. Difficult to rename now.")]
  public class WeekofYearPrimitive : Dimension
  {
    public WeekofYearPrimitive()
    {
      Name = DimensionName;
      // With FirstDay and Sunday, week numbers run 1 to 54. Math.Min folds 54 into the last of the
      // 53 instances, and - 1 turns the week number into an index.
      Evaluator = dateTime => Instances[Math.Min(CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(dateTime, CalendarWeekRule.FirstDay, DayOfWeek.Sunday), Instances.Length) - 1];
    }

    public const string DimensionName = "Week of Year";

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
          // Create a list of instances representing up to 53 weeks per year.
          _instances = new DimensionInstance[53];
          for (var i = 0; i < _instances.Length; i++)
          {
            // Instance values run 0 to 52, so each value is the week number minus one.
            _instances[i] = new DimensionInstance(i, i);
          }
        }

        return _instances;
      }
    }
  }
}
