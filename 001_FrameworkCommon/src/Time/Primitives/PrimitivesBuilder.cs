using System.Collections.Generic;

namespace Framework.Common.Time.Primitives
{
  /// <summary>
  /// The standard primitives included in kore. Add to the builder to include a new primitive. 
  /// </summary>
  internal static class PrimitivesBuilder
  {
    /// <summary>
    /// The list of primitives available.
    /// </summary>
    private static List<Dimension> Primitives = new List<Dimension>
    {
      new MonthPrimitive()
      , new DayofWeekPrimitive()
      , new DayofMonthPrimitive()
      , new DayofYearPrimitive()
      , new HourofDayPrimitive()
      , new WeekofYearPrimitive()
      , new YearPrimitive()
      , new MinutePrimitive()
    };

    /// <summary>
    /// <para>
    /// Builds and registers all primitives available
    /// </para>
    /// </summary>
    /// <param name="engine">The engine to register dimensions in.</param>
    internal static void BuildPrimitives(DimensionEngine engine)
    {
      // Entries compile in list order, and the list is static, so calling this again compiles the
      // same primitive instances into the engine a second time.
      foreach (var primitive in Primitives)
      {
        engine.Compile(primitive);
      }
    }
  }
}
