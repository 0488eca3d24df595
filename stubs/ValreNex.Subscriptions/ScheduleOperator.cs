// Stand-in for the maker's ValreNex.Scheduling library. The product's operator fires report schedules
// into the product database, which is not to be had here; this plain stand-in only runs while the
// service does, and says so.
using System;
using System.Diagnostics;

namespace ValreNex.Scheduling
{
    public class ScheduleOperator : IDisposable
    {
        public ScheduleOperator()
        {
            Trace.WriteLine("Schedule operator started.");
        }

        public void Dispose()
        {
            Trace.WriteLine("Schedule operator stopped.");
        }
    }
}
