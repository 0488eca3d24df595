namespace Framework.Common.Calculation
{
    /// <summary>
    /// The cumulative values around a series: the two before its start and the one after its end,
    /// each <see cref="CumulativeData.InvalidValue"/> where there is none.
    /// </summary>
    public class SeriesContext
    {
        public SeriesContext()
        {
            // Every neighbour starts as missing, and a caller sets only those it finds.
            PreviousPrevious = CumulativeData.InvalidValue;
            Previous = CumulativeData.InvalidValue;
            Last = CumulativeData.InvalidValue;
        }

        public double PreviousPrevious { get; set; }

        public double Previous { get; set; }

        public double Last { get; set; }
    }
}
