/*
 * Keeps bins in two sorted lists, one keyed by name for lookup and one keyed by an integer sort
 * order for output, and routes each reading to a bin. AddValue shifts the timestamp for the
 * interval type and zone, asks the subclass's DetermineBinName for a name, and creates the bin on
 * first use before storing the reading. Subclasses usually pre-create their bins in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Framework.Common.Time.GroupingClasses
{
    public abstract class GroupingBinsBase : IGroupingBins
    {
        public string Identifier { get; set; }

        public IntervalType IntervalType { get; private set; }

        public IEnumerable<GroupingBin> Bins
        {
            get { return _binsBySortOrder.Values; }
        }

        public IDictionary<string, GroupingBin> BinDictionary
        {
            get
            {
                // A fresh dictionary is built on each get, so changes to it never reach the
                // grouping's own lists.
                IDictionary<string, GroupingBin> returnDictionary = new Dictionary<string, GroupingBin>(_binsByName.Count);
                foreach (GroupingBin groupingBine in _binsBySortOrder.Values)
                    returnDictionary.Add(groupingBine.Identifier, groupingBine);
                return returnDictionary;
            } 
        }

        public CultureInfo CultureInfo { get; private set; }

        private readonly SortedList<string, GroupingBin> _binsByName;
        private readonly SortedList<int, GroupingBin> _binsBySortOrder;

        protected SortedList<string, GroupingBin> BinsByName
        {
            get { return _binsByName; }
        }

        protected SortedList<int, GroupingBin> BinsBySortOrder
        {
            get { return _binsBySortOrder; }
        }

        protected GroupingBinsBase(CultureInfo cultureInfo, IntervalType intervalType)
        {
            if (cultureInfo == null)
                throw new ArgumentNullException("cultureInfo");

            this._binsByName = new SortedList<string, GroupingBin>();
            this._binsBySortOrder = new SortedList<int, GroupingBin>();
            CultureInfo = cultureInfo;
            this.IntervalType = intervalType;
        }

        public virtual void AddValue(DateTimeOffset timestamp, double value, TimeZoneInfo timeZoneInfo)
        {
            string binName = DetermineBinName(timestamp, timeZoneInfo);
            if (!_binsByName.ContainsKey(binName))
            {
                AddBin(binName);
            }

            _binsByName[binName].AddReading(timestamp, value);
        }

        protected virtual string DetermineBinName(DateTimeOffset dateTimeOffset, TimeZoneInfo timeZoneInfo)
        {
            DateTimeOffset adjustedDateTimeOffset = AdjustForIntervalType(dateTimeOffset, timeZoneInfo);
            return DetermineBinName(adjustedDateTimeOffset);
        }

        protected abstract string DetermineBinName(DateTimeOffset dateTimeOffset);

        /// <summary>
        /// Both bounds are inclusive and each bin's name is its number: 0 to 23 gives 24 bins "0"
        /// to "23"; a first bin above the last gives none.
        /// </summary>
        protected void CreateNumericBins(int firstBin, int lastBin)
        {
            for (int i = firstBin; i <= lastBin; i++)
            {
                string name = i.ToString(CultureInfo);
                AddBin(name, name, i);
            }
        }

        protected void AddBin(string binName)
        {
            int intBinName;
            // NumberStyles.None accepts digits only, so "2012" sorts as 2012 while names such as
            // "-1" or "Jan" get the next order after the current maximum, or 0 when there are no
            // bins.
            if (!int.TryParse(binName, NumberStyles.None, CultureInfo, out intBinName))
            {
                AddBin(binName, binName, (_binsBySortOrder.Keys.Count() > 0 ? _binsBySortOrder.Keys.Max() + 1 : 0));
            }
            AddBin(binName, binName, intBinName);
        }

        protected void AddBin(string binName, string displayName, int binSortOrder)
        {
            lock (_binsByName)
            {
                // Duplicate names are ignored; sort orders must also be unique, since
                // SortedList.Add throws on a repeated key.
                if (_binsByName.ContainsKey(binName))
                    return;

                GroupingBin bin = new GroupingBin(binName)
                                  {
                                      DisplayName = displayName
                                  };
                _binsByName.Add(binName, bin);
                _binsBySortOrder.Add(binSortOrder, bin);
            }
        }
        
        protected DateTimeOffset AdjustForIntervalType(DateTimeOffset dateTimeOffset, TimeZoneInfo timeZoneInfo)
        {
            return AdjustForIntervalType(new DateTime(dateTimeOffset.UtcTicks,DateTimeKind.Utc), timeZoneInfo);
        }

        protected DateTimeOffset AdjustForIntervalType(DateTime dateTime, TimeZoneInfo timeZoneInfo)
        {
            
            // Only a DateTime of kind Utc is taken as is; any other kind is read as a clock time
            // in timeZoneInfo.
            var dt = dateTime.Kind == DateTimeKind.Utc
                              ? dateTime
                              : TimeZoneInfo.ConvertTime(dateTime, timeZoneInfo, TimeZoneInfo.Utc);

            DateTime result;

            switch (IntervalType)
            {
                case IntervalType.IntervalBeginning:
                    result = dt;
                    break;
                case IntervalType.IntervalEnding:
                    // For interval-ending data the stamp marks the end of its interval, so 2 ms
                    // are taken off to land in the interval it closes: a reading at 03:00:00 is
                    // filed at 02:59:59.998, in the 2 o'clock hour.
                    result = dt.AddMilliseconds(-2);
                    break;
                default:
                    throw new NotImplementedException();
            }

            // The shifted UTC time is turned back into timeZoneInfo's clock time so subclasses
            // read year, month or hour in that zone.
            return MakeDateTimeOffset(TimeZoneInfo.ConvertTime(result,TimeZoneInfo.Utc, timeZoneInfo), timeZoneInfo);
        }

        protected static DateTimeOffset MakeDateTimeOffset(DateTime dateTime, TimeZoneInfo timeZoneInfo)
        {
            // A Utc-kind input is converted straight to the zone; any other kind is read as a
            // clock time in the zone, sent to UTC and converted back, so both paths carry the
            // zone's offset.
            if (dateTime.Kind == DateTimeKind.Utc)
            {
                DateTimeOffset converted = TimeZoneInfo.ConvertTime(dateTime, timeZoneInfo);
                return converted;
            }
            else
            {
                var toUTc = TimeZoneInfo.ConvertTime(dateTime, timeZoneInfo, TimeZoneInfo.Utc);
                DateTimeOffset dto = TimeZoneInfo.ConvertTime(new DateTimeOffset(toUTc), timeZoneInfo);
                return dto;
            }
        }
    }
}
