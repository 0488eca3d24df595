using System;
using System.Diagnostics.CodeAnalysis;

namespace Framework.Common.Time.Primitives
{
  /// <summary>
  /// Implements the <see cref="IDimension" /> interface from a hard-coded set of values represented as <see cref="DayOfWeek" /> .NET enumeration.
  /// </summary>
  [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Dayof", Justification="Existing code. Difficult to rename now.")]
  public class DayofWeekPrimitive : Dimension
  {
    public DayofWeekPrimitive()
    {
      Name = DimensionName;
      // DayOfWeek values run from 0 (Sunday) to 6 (Saturday) and index the array directly. The
      // order is therefore Sunday-first whatever the culture.
      Evaluator = dateTime => Instances[(int)dateTime.DayOfWeek];
    }

    public const string DimensionName = "Day of Week";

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
          // Create a list of instances - in this case, each day of the week.
          _instances = new DimensionInstance[7];
          for (var i = 0; i < _instances.Length; i++)
          {
            // Each instance's value is the DayOfWeek itself, and its position is that enum's
            // number.
            _instances[i] = new DimensionInstance((DayOfWeek)i, i);
          }
        }

        return _instances;
      }
    }
  }
}
