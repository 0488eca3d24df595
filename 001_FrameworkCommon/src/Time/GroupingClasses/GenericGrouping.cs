/*
 * Splits a time range into consecutive bins whose edges come from an IGroupingCalculator resolved
 * through ObjectFactory, and files readings into them by boundary index. The constructor fetches
 * the boundary list for the range and dimension, then BuildBins turns each pair of neighbouring
 * boundaries into a bin named by its index. AddValue asks the calculator for a timestamp's index
 * without the base class's interval-type adjustment, and adds a bin on the fly if that index has
 * none.
 */
using Framework.Interfaces.CommonDataStructures;
using Framework.Interfaces.Time;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace Framework.Common.Time.GroupingClasses
{
    public class GenericGrouping : GroupingBinsBase
    {
        private TimeZoneInfo TimeZoneInformation { get; set; }
        private GroupingDimension Dimension { get; set; }
        private Func<CultureInfo, DateTimeOffset, string> NamingDelegate { get; set; }
        private IGroupingCalculator Calculator { get; set; }
        private ReadOnlyCollection<DateTimeOffset> Boundaries { get; set; }

        public GenericGrouping(CultureInfo cultureInfo, TimeZoneInfo timeZoneInfo, 
                               GroupingDimension groupingDimension, 
                               DateTimeOffset startTime, DateTimeOffset endTime, 
                               Func<CultureInfo, DateTimeOffset, string> namingDelegate,
                               IntervalType intervalType) : base(cultureInfo, intervalType)
        {
            this.TimeZoneInformation = timeZoneInfo;
            this.Dimension = groupingDimension;                               
            this.NamingDelegate = namingDelegate;
            this.Calculator = Framework.Common.Factory.ObjectFactory.Resolve<IGroupingCalculator>();  
            // Calculator must be assigned before this call, and Boundaries before BuildBins, which
            // reads it.
            this.Boundaries = this.Calculator.GetGroupingByDimension(startTime, endTime, this.Dimension, CultureInfo, this.TimeZoneInformation);      
            BuildBins();
        }

       

        private void BuildBins()
        {
            if (this.Boundaries == null || this.Boundaries.Count < 2)
                throw new ArgumentException("List of bin dates is empty");
            int indx = 0;
            // N boundaries give N-1 bins: with four boundaries the loop makes bins "0", "1" and
            // "2", each sorted by its own index.
            for (int i = 0; i < this.Boundaries.Count - 1; i++)
            {
                // The display name comes from the delegate applied to the bin's starting boundary,
                // or falls back to the index.
                string name = this.NamingDelegate != null ? this.NamingDelegate(CultureInfo, this.Boundaries[i]) : i.ToString(CultureInfo);
                AddBin(indx.ToString(CultureInfo), name, indx);
                indx++;
            }
        }


        protected override string DetermineBinName(DateTimeOffset dateTimeOffset)
        {
            return this.Calculator.FindGroupingIndex(Boundaries, dateTimeOffset).ToString();
            
        }

        public override void AddValue(DateTimeOffset timestamp, double value, TimeZoneInfo timeZoneInfo)
        {
            string binName = DetermineBinName(timestamp);
            if (!BinsByName.ContainsKey(binName))
            {
                AddBin(binName);
            }

            BinsByName[binName].AddReading(timestamp, value);
        }
    }
}
