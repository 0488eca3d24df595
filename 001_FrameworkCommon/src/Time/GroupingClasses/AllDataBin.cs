/*
 * Puts every timestamp into the single "All Data" bin, created in the constructor, so
 * DetermineBinName ignores the value it is given.
 */
using System;
using System.Globalization;

namespace Framework.Common.Time.GroupingClasses
{
  public class AllDataBin : GroupingBinsBase
  {
    public const string AllDataBinName = "All Data";

    public AllDataBin(CultureInfo cultureInfo, IntervalType intervalType)
      : base(cultureInfo, intervalType)
    {
      //This initializes the single bin.
      AddBin(AllDataBinName);
    }

    protected override string DetermineBinName(DateTimeOffset dateTimeOffset)
    {
      return AllDataBinName;
    }
  }
}
