using System.Diagnostics.CodeAnalysis;

namespace Framework.Common.Time.Primitives
{
  /// <summary>
  /// The hour per day.
  /// </summary>
  [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Hourof", Justification="Existing code. Difficult to rename now.")]
  public class HourofDayPrimitive : Dimension
  {
    public HourofDayPrimitive()
    {
      Name = DimensionName;
      // Hour runs 0 to 23 and is used directly as the index. It is the wall-clock hour of the
      // value as passed in.
      Evaluator = dateTime => Instances[dateTime.Hour];
    }

    public const string DimensionName = "Hour of Day";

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
          // Create a list of instances representing 24 hours per day.
          _instances = new DimensionInstance[24];
          for (var i = 0; i < _instances.Length; i++)
          {
            // The instance value equals its position, 0 to 23.
            _instances[i] = new DimensionInstance(i, i);
          }
        }

        return _instances;
      }
    }
  }
}
