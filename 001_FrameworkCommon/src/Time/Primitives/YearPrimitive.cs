using System;

namespace Framework.Common.Time.Primitives
{
	/// <summary>
	/// The year.
	/// </summary>
	public class YearPrimitive : Dimension
	{
    public YearPrimitive()
    {
      Name = DimensionName;
      // The index is the year minus the first instance's value (1980). Years outside the built
      // range throw IndexOutOfRangeException.
      Evaluator = dateTime => Instances[dateTime.Year - (int)Instances[0].Value];
    }

    public const string DimensionName = "Year";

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
          // Create a list of instances representing each year from 1980 up to 100 years after the present
          const int yearMinFromNowAmountPerDocumentation = 1980;
          // The range is fixed by the clock at first access. If the current year is Y, there are Y
          // + 100 - 1980 instances, covering 1980 to Y + 99.
          var yearMinSetByDocumentation = DateTime.Now.Year + 100;
          _instances = new DimensionInstance[yearMinSetByDocumentation - yearMinFromNowAmountPerDocumentation];
          for (var i = 0; i < _instances.Length; i++)
          {
            _instances[i] = new DimensionInstance(yearMinFromNowAmountPerDocumentation + i, i);
          }
        }

        return _instances;
      }
    }
  }
}
