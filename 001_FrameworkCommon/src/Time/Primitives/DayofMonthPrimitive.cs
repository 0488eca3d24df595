using System.Diagnostics.CodeAnalysis;

namespace Framework.Common.Time.Primitives
{
  /// <summary>
  /// Day of the month.
  /// </summary>
  [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Dayof", Justification="Existing code. Difficult to rename now.")]
  public class DayofMonthPrimitive : Dimension
  {
    public DayofMonthPrimitive()
    {
      Name = DimensionName;
      // Day runs 1 to 31, so the instance at index Day - 1 holds the value Day.
      Evaluator = dateTime => Instances[dateTime.Day - 1];
    }

    public const string DimensionName = "Day of Month";

    /// <summary>
    /// <para>Gets the dimension's set of instances.</para>
    /// </summary>
    /// <value></value>
    private DimensionInstance[] _instances;

    public override DimensionInstance[] Instances
    {
      get
      {
        // Instances are built on first access and reused afterwards.
        if (_instances == null)
        {
          // Create a list of instances.
          // We will create 31 instances as there are up to 31 days in a month.
          _instances = new DimensionInstance[31];

          // i starts at 0, so on the first iteration the instance value will be 1.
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
