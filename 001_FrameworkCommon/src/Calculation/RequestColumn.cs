using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Diagnostics.CodeAnalysis;
using Framework.Common.Calculation.Validation;



namespace Framework.Common.Calculation
{
    /// <summary>
    /// RequestColumn is an abstract class representing requested data in a DataRequest object.
    /// This class contains a display name for columns in the result set, and a method to retrieve the data internally.
    /// </summary>
    [Serializable]
    public abstract class RequestColumn
    {
        /// <summary>
        /// DateTime.MinValue means "not set": the getter then falls back to the parent request's
        /// default. Assigning MinValue on purpose therefore cannot be told apart from never setting
        /// it.
        /// </summary>
        private DateTime _timeRangeStart = DateTime.MinValue;
        /// <summary>
        /// DateTime.MaxValue means "not set" in the same way, so an explicit MaxValue also falls
        /// back to the parent request's end.
        /// </summary>
        private DateTime _timeRangeEnd = DateTime.MaxValue;
        private const int VALUE_COLUMN_INDEX = 1;
        /// <summary>
        /// Not carried through serialization, so a deserialized column has a null ResultTable until
        /// RetrieveData runs again.
        /// </summary>
        [NonSerialized]
        private DataTable _resultTable = null;
        private string _displayName;
        private TimeZoneInfo _timeZone;
        private double _missingValueFillNumber;
        private bool _isTopLevelChild;
        /// <summary>
        /// Never null; its contents are only replaced through SetSeriesFilters.
        /// </summary>
        private readonly List<TimeDimensionRequestColumn> _seriesFilters;

        /// <summary>
        /// Protected constructor for RequestColumn, called only by subclasses because this class is abstract.
        /// </summary>
        protected RequestColumn()
        {
            IsVisibleInResultSet = true;
            RollupMethod = AggregationType.None;
            AggregationMethod = AggregationType.None;
            MissingValueFillMethod = MissingValueFillType.NullValues;
            _seriesFilters = new List<TimeDimensionRequestColumn>();
        }

        /// <summary>
        /// This property retrieves the parent request that contains this column.
        /// </summary>
        public DataRequest ParentRequest { get; set; }

        /// <summary>
        /// This property returns the start of requested data for this request column.
        /// If the start time is not explicitly set on this column, the default time range start of the parent request is returned.
        /// </summary>
        public virtual DateTime TimeRangeStart
        {
            get
            {
                // This fallback dereferences ParentRequest, so ParentRequest must be set before
                // the range is read while the field is unset.
                if (_timeRangeStart == DateTime.MinValue)
                    return ParentRequest.DefaultTimeRangeStart;
                return _timeRangeStart;
            }
            set { _timeRangeStart = value; }
        }

        /// <summary>
        /// This property returns the end of requested data for this request column.
        /// If the end time is not explicitly set on this column, the default time range end of the parent request is returned.
        /// </summary>
        public virtual DateTime TimeRangeEnd
        {
            get
            {
                if (_timeRangeEnd == DateTime.MaxValue)
                    return ParentRequest.DefaultTimeRangeEnd;
                return _timeRangeEnd;
            }
            set { _timeRangeEnd = value; }
        }

        /// <summary>
        /// This property represents the index of the value column within the result set. By default we use only two columns in the result set.
        /// This exists as an override for cases where we need to have additional columns like the instance information in the result set (ex: time dimensions).
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Instance semantics are necessary for this member.")]
        public virtual int ResultTableValueColumnIndex
        {
            // Subclasses whose result table carries extra columns ahead of the value override this
            // index.
            get{ return VALUE_COLUMN_INDEX;}
        }

        /// <summary>
        /// This property gets the extra columns to be included in the result set.
        /// This is used exclusively by time dimension columns, where these columns serve as the column's filters.
        /// </summary>
        public ReadOnlyCollection<TimeDimensionRequestColumn> SeriesFilters
        {
            // The wrapper reads the live list, so a reference kept by a caller shows later
            // SetSeriesFilters changes.
            get { return _seriesFilters.AsReadOnly(); }
        }

        /// <summary>
        /// This method sets the extra columns to be included in the result set.
        /// This is used exclusively by time dimension columns, where these columns serve as the column's filters.
        /// </summary>
        /// <param name="seriesFilters">The series filters to write out as a part of the viewable result set.</param>
        public void SetSeriesFilters(IEnumerable<TimeDimensionRequestColumn> seriesFilters)
        {
            // Cleared first so that passing null removes any earlier filters instead of keeping
            // them.
            _seriesFilters.Clear();

            if (seriesFilters == null)
                return;

            // Duplicates are kept as given, and the argument is enumerated once here.
            _seriesFilters.AddRange(seriesFilters);

            // These flags are set on the caller's own objects, which are then hidden from the
            // result set wherever else they are used.
            foreach (TimeDimensionRequestColumn i in _seriesFilters)
            {
                i.IsSeriesFilter = true;
                i.IsVisibleInResultSet = false;
            }
        }

        /// <summary>
        /// Gets or sets the TimeZone information for the data that is to be returned for this request.
        /// If the TimeZone is not explicitly set on this column, the default time zone of the parent request is returned.
        /// </summary>
        public TimeZoneInfo TimeZone
        {
            get
            {
                // A null zone falls back to the parent request, which must then be set.
                return _timeZone ?? ParentRequest.DefaultTimeZone;
            }
            set
            {
                _timeZone = value;
            }
        }
        /// <summary>
        /// Gets the alias to use for the display name. This alias is used when a column's DisplayName is long or contains
        /// characters that cannot be used in field names.
        /// </summary>
        public string ColumnAlias { get; protected set; }

        /// <summary>
        /// Gets or sets the names display name for the column within the result table.
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                _displayName = value;
                // The alias drives Equals and GetHashCode, so renaming a column changes its
                // identity; don't rename it while it sits in a hashed collection.
                ColumnAlias = GetColumnAlias(_displayName);
            }
        }

        /// <summary>
        /// If there are missing values in the source data, this property is used to determine the method of handling then when building the resultant data set.
        /// </summary>
        public MissingValueFillType MissingValueFillMethod { get; set; }

        /// <summary>
        /// If there are missing values in the source data, this property is used to determine the number to replace them with.
        /// </summary>
        public double MissingValueFillNumber
        {
            get { return _missingValueFillNumber; }
            set
            {
                _missingValueFillNumber = value;
                // Setting the number also switches the method to OtherValue; setting
                // MissingValueFillMethod afterwards overrides that, so order matters.
                MissingValueFillMethod = MissingValueFillType.OtherValue;
            }
        }

		/// <summary>
		/// This property determines the manner in which the data values for the get requested interval should be aggregated.
		/// </summary>
		public AggregationType AggregationMethod { get; set; }

		/// <summary>
		/// This property determines the manner in which the data values for all columns will be aggregated.
		/// </summary>
        public AggregationType RollupMethod { get; set; }

        public bool IsVisibleInResultSet { get; set; }

        /// <summary>
        /// Determines whether or not to aggregate the given label to the largest timestamp of all columns given
        /// </summary>
        public bool RollupLabelToLargestTimestamp { get; set; }

        /// <summary>
        /// If applicable, top level children of this request column, or child columns that result at the highest roll-up level.
        /// </summary>
        public bool IsTopLevelChild
        {
            get { return _isTopLevelChild; }
            set { _isTopLevelChild = value; }
        }

        /// <summary>
        /// Gets the result table that was retrieved by this request column. Only public get call is from DataRequest to do the final merge of every request table into one final table.
        /// Only private set call is setting the property which will be filled by subclasses of this class.
        /// </summary>
        public DataTable ResultTable
        {
            get { return _resultTable; }
            protected set { _resultTable = value; }
        }

        /// <summary>
        /// Returns the expected column name for a timestamp in a result set from a given data source. Each data source type will override this to return something different as needed.
        /// </summary>
        public virtual string TimestampUtcColumnName { get { return "Timestamp"; } }

        /// <summary>
        /// Indicates what kind of column this represents to determine any special processing.
        /// </summary>
        public virtual ColumnType RequestColumnType
        {
            get { return ColumnType.None; }
        }

        /// <summary>
        /// If checks for data integrity are enabled, this value indicates whether or not those checks should be used.
        /// </summary>
        internal bool DataIntegrityChecksEnabled { get; set; }

        /// <summary>
        /// Returns a category indicating where a data integrity error reported by this column would come from. By default the request column itself is the source identifier.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "We must create a new object each time for data safety reasons.")]
        public virtual DataValidationResultIdentifier DataIntegritySourceIdentifier
        {
            // A fresh identifier is built per call. It compares by display name, so separate
            // instances for the same column are still equal.
            get { return new DataValidationResultIdentifier(this); }
        }

        /// <summary>
        /// Returns a copy of this RequestColumn instance used for result caching purposes.
        /// Some implementations of RequestColumn have additional work that needs to be done to deep clone sub-items, those classes override this virtual method.
        /// NOTE: Subclass MUST clone data specific to those subclasses, and return THAT type instead of a clone of this base type.
        /// </summary>
        /// <param name="displayName">The display name to set for the cloned column's result table.</param>
        /// <returns>A new cloned RequestColumn instance that will act just like this one.</returns>
        public virtual RequestColumn Clone(string displayName)
        {
            // The base returns null, so callers must handle null from any subclass that does not
            // override this.
            return null;
        }

        /// <summary>
        /// This method retrieves data using the designated method specific to the subclass of RequestColumn in use.
        /// It creates a resultant DataTable object, containing the raw data that this request column represents.
        /// </summary>
        public void RetrieveData()
        {
            // The time range and time zone fallbacks all dereference ParentRequest, so this is
            // checked before any subclass retrieval runs.
            if (ParentRequest == null)
                throw new InvalidOperationException("Parent Request property must be set.");

            RetrieveColumnData();
        }

        /// <summary>
        /// This method provides the ability to overwrite missing values in the underling results. Subclasses are responsible for implementing this functionality appropriately.
        /// </summary>
        public virtual void FillMissingValues()
        { 
            
        }

        /// <summary>
        /// Overridden to check if two data columns are equal.
        /// </summary>
        public override bool Equals(object obj)
        {

            // Check ref equality. If this is null or different type, cannot be equal.
            if (obj == null || GetType() != obj.GetType())
                return false;

            // Check the base's equality. Note that both intrinstically must be the same CLR type.
            var obj2 = obj as RequestColumn;
            // Equality is the same runtime type plus the same alias. "Flow Rate" and "flow-rate"
            // both give "_flow_rate" and so count as equal.
            if (obj2 == null)
                return false;
            else
                return ColumnAlias == obj2.ColumnAlias;
        }
        
        /// <summary>
        /// Overridden to provide a hash code for this request column type.
        /// </summary>
        public override int GetHashCode()
        {
            // ColumnAlias stays null until DisplayName is assigned, so DisplayName must be set
            // before hashing.
            return ColumnAlias.GetHashCode();
        }

        /// <summary>
        /// Returns a SQL-safe column name for the inputted display name.
        /// </summary>
        /// <param name="displayName">Display name for the column.</param>
        public static string GetColumnAlias(string displayName)
        {
            // Example: "Flow Rate (kW)" becomes "_flow_rate__kw_". Only space, hyphen and
            // parentheses are replaced; all other characters pass through. A null name yields "_".
            displayName = "_" + displayName;
            displayName = displayName.Replace(" ", "_");
            displayName = displayName.Replace("-", "_");
            displayName = displayName.Replace("(", "_");
            displayName = displayName.Replace(")", "_");
            // Invariant culture keeps the lowering the same whatever the thread culture is.
            return displayName.ToLower(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns a column name from Ion which is normalized for use with calculations.
        /// </summary>
        /// <param name="displayName">The name of the column in Ion.</param>
        public static string GetNormalizedDisplayName(string displayName)
        {
            if ( string.IsNullOrEmpty( displayName ) )
            {
                // An empty string is rejected with the same exception type as null.
                throw new ArgumentNullException( "displayName" );
            }

            // Keeps only ASCII letters, digits, space and hyphen. Unlike GetColumnAlias, spaces
            // and hyphens survive here.
            var removeBlanks = new Regex( "[^a-zA-Z0-9 -]" );

            string normalizedDisplayName = removeBlanks.Replace( displayName, string.Empty );

            if ( string.IsNullOrEmpty( normalizedDisplayName ) )
            {
                // Used when every character was stripped. The result is numeric text that may
                // start with a minus sign.
                normalizedDisplayName = displayName.GetHashCode().ToString();
            }

            return normalizedDisplayName;
        }

        /// <summary>
        /// Retrieves the column data in a subclass reproducable manner.
        /// </summary>
        protected abstract void RetrieveColumnData();
    }
}
