namespace Framework.Common.Time.Primitives
{
  /// <summary>
  /// The minute of the hour.
  /// </summary>
  public class MinutePrimitive : Dimension
  {
    public MinutePrimitive()
    {
      Name = DimensionName;
      // Minute runs 0 to 59 and is used directly as the index. The instance value equals the
      // minute.
      Evaluator = dateTime => Instances[dateTime.Minute];
    }

    public const string DimensionName = "Minute";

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
          // Create a list of instances.
          // We will create 60 instances as there are 60 minutes in an hour.
          _instances = new DimensionInstance[60];

          // i starts at 0, so on the first iteration the instance value will be 0.
          for (var i = 0; i < _instances.Length; i++)
          {
            _instances[i] = new DimensionInstance(i, i);
          }
        }

        return _instances;
      }
    }
  }
}
