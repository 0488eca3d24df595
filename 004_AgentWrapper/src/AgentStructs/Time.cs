using System;

namespace AgentWrapper.AgentStructs
{
    public struct Time
    {
        public int tm_sec;
        public int tm_min;
        public int tm_hour;
        public int tm_mday;		// day of month, 1-31
        public int tm_mon;		// month of year 0-11
        public int tm_year;		// year-1900
        public int tm_wday;		// day of week 0-6
        public int tm_yday;		// day of year, 0-365
        public int tm_isdst;

        public override string ToString()
        {
            // Fields print raw: tm_mon 2 shows as 2 and tm_year 120 as 120, with no month or 1900
            // adjustment.
            return String.Format("{0}/{1}/{2} {3}:{4}:{5} -- {6} {7} {8}", tm_mday, tm_mon, tm_year, tm_hour, tm_min, tm_sec, tm_wday, tm_yday, tm_isdst);
        }
    }
}
