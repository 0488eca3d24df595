/*
 * Merges the per-column result tables of a DataRequest into one DataTable ordered by timestamp.
 * BuildMergedResultSet is the only public entry: it resets state and builds parallel lists of
 * columns, their result tables and row cursors, then builds the output schema from those lists,
 * seeds last-known values, and loops. Each pass picks the earliest pending timestamp across all
 * cursors and the optional timestamp alignment column. It then skips timestamps that a global
 * filter rejects, or fills one output row from every column's cursor row or its missing-value
 * rule. Duplicate timestamps are handled by repeating a pass at the same timestamp, driven by two
 * flags shared between passes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;



namespace Framework.Common.Calculation
{
    /// <summary>
    /// This class coordinates the merging of many result sets together into one.
    /// </summary>
    [SuppressMessage( "Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Data table is used by client and must be disposed there." )]
    public sealed class ResultSetManager
    {
        /// <summary>
        /// Every input result table and the merged output keep their timestamp in column 0.
        /// </summary>
        private const int TIMESTAMP_COLUMN_INDEX = 0;
        /// <summary>
        /// Time dimension result tables carry their instance value in column 2; only its data type
        /// is read here, to type the output instance column.
        /// </summary>
        private const int INSTANCE_COLUMN_INDEX = 2;
        private DataRequest _associatedDataRequest;
        private DateTime _requestMinTime;
        private DateTime _requestMaxTime;
        /// <summary>
        /// Timestamp of the row under the cursor of the column being processed; DateTime.MaxValue
        /// stands for an exhausted cursor whose column still needs filling.
        /// </summary>
        private DateTime _processingDateTime = DateTime.MaxValue;
        /// <summary>
        /// Last row added to the output, read by the LastKnownValue fill; seeded by
        /// BypassLastKnownValueData before the loop, so it is never null there.
        /// </summary>
        private DataRow _previousResultRow = null;
        /// <summary>
        /// Timestamp of the last pass that was not globally filtered, used to detect the next
        /// timestamp moving backwards.
        /// </summary>
        private DateTime _lastProcessedTimestamp = DateTime.MinValue;
        private DataTable _resultTable;
        private int _processingResultRowIdx;
        /// <summary>
        /// Set during a pass when a data column's next row has the same timestamp as its current
        /// one, so the loop runs once more at the same timestamp.
        /// </summary>
        private bool _duplicateNextRowLocated;
        /// <summary>
        /// Copy of the flag above taken at the end of a pass; while true the next pass reuses the
        /// timestamp instead of asking for a new one.
        /// </summary>
        private bool _processingDuplicateRow;
        private RequestColumn _timestampAlignmentColumn;
        /// <summary>
        /// Row cursor into the alignment column's table, kept apart from the data cursors.
        /// </summary>
        private int _timestampAlignmentProcessedResultRowIndex;

        /// <summary>
        /// Global-filter dimension columns get no cursor; they are consulted only through
        /// IsTimestampValidForFilter and ProcessTimestamp.
        /// </summary>
        private List<TimeDimensionRequestColumn> _globalFilterRequestColumns;
        /// <summary>
        /// The next three lists are parallel: index i of each refers to the same column, its result
        /// table and its next unread row.
        /// </summary>
        private List<RequestColumn> _dataRequestColumns;
        private List<DataTable> _dataRequestResultSets;
        private List<int> _dataRequestProcessedResultRowIndices;
        /// <summary>
        /// Keyed by column, so two columns of the same type with the same ColumnAlias share one
        /// entry under RequestColumn.Equals.
        /// </summary>
        private Dictionary<RequestColumn, List<RequestColumn>> _dataRequestFilterRequestColumns;


        private void InitializeMerge( DataRequest associatedDataRequest )
        {
            // ClearPointers sets _associatedDataRequest to null, so it must run before the
            // assignment below.
            ClearPointers();
            _duplicateNextRowLocated = false;
            _processingDuplicateRow = false;
            _associatedDataRequest = associatedDataRequest;
            // The request's min and max times bound the merge loop.
            _associatedDataRequest.GetMinMaxTimes( out _requestMinTime, out _requestMaxTime );

            // The output schema is built from the lists filled here, so this call must come first.
            InitializeInputResultTableIndices();
            InitializeOutputTableColumns();
        }

        /// <summary>
        /// Resets all per-merge state so one manager can build more than one merged set.
        /// </summary>
        private void ClearPointers()
        {
            _globalFilterRequestColumns = new List<TimeDimensionRequestColumn>();
            _dataRequestProcessedResultRowIndices = new List<int>();
            _dataRequestColumns = new List<RequestColumn>();
            _dataRequestResultSets = new List<DataTable>();
            _dataRequestFilterRequestColumns = new Dictionary<RequestColumn, List<RequestColumn>>();
            _lastProcessedTimestamp = DateTime.MinValue;

            _previousResultRow = null;
            _associatedDataRequest = null;
            _resultTable = DataRequest.CreateDataTable();
        }

        /// <summary>
        /// Output column order is the timestamp, then an alias and instance column for each global
        /// filter, then value and instance columns for each non-global dimension, then one value
        /// column for each remaining column.
        /// </summary>
        private void InitializeOutputTableColumns()
        {
            _resultTable = DataRequest.CreateDataTable( "Merge" );

            _resultTable.Columns.Add( new DataColumn( "Timestamp", typeof( DateTime ) ) );

            for ( int i = 0; i < _globalFilterRequestColumns.Count; i++ )
            {
                TimeDimensionRequestColumn column = _globalFilterRequestColumns[ i ];
                _resultTable.Columns.Add( column.ColumnAlias, typeof( string ) );
                _resultTable.Columns.Add( column.ColumnInstanceAlias, typeof( int ) );
            }

            for ( int i = 0; i < _dataRequestColumns.Count; i++ )
            {
                var timeDimensionRC = _dataRequestColumns[ i ] as TimeDimensionRequestColumn;
                if ( timeDimensionRC != null )
                {
                    // Dimension columns were added to _dataRequestColumns before data columns, so
                    // index i also selects their result table; the output types are copied from
                    // that table.
                    _resultTable.Columns.Add( timeDimensionRC.ColumnAlias, _dataRequestResultSets[ i ].Columns[ timeDimensionRC.ResultTableValueColumnIndex ].DataType );
                    _resultTable.Columns.Add( timeDimensionRC.ColumnInstanceAlias, _dataRequestResultSets[ i ].Columns[ INSTANCE_COLUMN_INDEX ].DataType );
                }
            }

            for ( int rcColIdx = 0; rcColIdx < _dataRequestColumns.Count; rcColIdx++ )
            {
                if ( !( _dataRequestColumns[ rcColIdx ] is TimeDimensionRequestColumn ) )
                {
                    RequestColumn rc = _dataRequestColumns[ rcColIdx ];
                    // A data column's output type comes from its own table at
                    // ResultTableValueColumnIndex, which is 1 unless a subclass overrides it.
                    _resultTable.Columns.Add( _dataRequestColumns[ rcColIdx ].ColumnAlias, _dataRequestResultSets[ rcColIdx ].Columns[ rc.ResultTableValueColumnIndex ].DataType );
                }
            }
        }

        private void InitializeInputResultTableIndices()
        {
            // Null when the request has no Timestamp-type column; every use below checks for that.
            _timestampAlignmentColumn = _associatedDataRequest.AllRequestColumns.GetTimestampRequest();
            _timestampAlignmentProcessedResultRowIndex = 0;

            var dimensionRequestColumns = _associatedDataRequest.AllRequestColumns.GetDimensionRequests();

            // Non-global dimensions are registered before the data columns, fixing their position
            // in the parallel lists and in the output schema.
            foreach ( TimeDimensionRequestColumn rc in dimensionRequestColumns )
            {
                if ( rc.IsGlobalFilter )
                {
                    _globalFilterRequestColumns.Add( rc );
                }
                else
                {
                    _dataRequestColumns.Add( rc );
                    _dataRequestResultSets.Add( rc.ResultTable );
                    _dataRequestProcessedResultRowIndices.Add( 0 );
                    CreateFilterSet( rc );
                }
            }

            // Only Data-type columns are merged here; calculated and timestamp columns are not
            // added to the lists.
            var dataRequestColumns = _associatedDataRequest.AllRequestColumns.GetDataRequests();

            foreach ( RequestColumn rc in dataRequestColumns )
            {
                _dataRequestColumns.Add( rc );
                _dataRequestResultSets.Add( rc.ResultTable );
                _dataRequestProcessedResultRowIndices.Add( 0 );
                CreateFilterSet( rc );
            }
        }

        /// <summary>
        /// Runs one full merge for the given request and returns a new table; all state from any
        /// earlier call is replaced.
        /// </summary>
        public DataTable BuildMergedResultSet( DataRequest associatedDataRequest )
        {
            InitializeMerge( associatedDataRequest );

            // Must run after InitializeMerge, which supplies the schema for the seed row and the
            // cursors it advances, and before the loop reads any row.
            BypassLastKnownValueData();
            _resultTable.BeginLoadData();

            DateTime processingTimestamp = _requestMinTime;

            // Runs until the pending timestamp reaches the request max; at exactly the max it
            // continues only for a duplicate. Example: two rows at 10:00 in one column give a
            // first pass that reads row 0 and sets the flag, then a second pass at 10:00 that
            // reads row 1.
            while ( processingTimestamp < _requestMaxTime || ( _duplicateNextRowLocated && processingTimestamp == _requestMaxTime ) )
            {
                _duplicateNextRowLocated = false;

                if ( !_processingDuplicateRow )
                {
                    // Returns the earliest unread timestamp across data cursors and the alignment
                    // cursor, or DateTime.MaxValue when all are exhausted.
                    processingTimestamp = GetNextValidTimestamp( _dataRequestResultSets, _dataRequestProcessedResultRowIndices, isFilteredSet: false );

                    //
                    // Sparse databases like Ion, the timestamp alignment column could get ahead of the actual query request, so reset to match the next valid timestamp.
                    //
                    if ( processingTimestamp < _lastProcessedTimestamp && _timestampAlignmentColumn != null )
                    {
                        // The helper works on lists, so the single alignment cursor is wrapped and
                        // copied back afterwards.
                        var timestampAlignmentProcessedResultRowIndices = new List<int> { _timestampAlignmentProcessedResultRowIndex };
                        DecrementResultSetsToTimestamp( processingTimestamp, new List<DataTable> { _timestampAlignmentColumn.ResultTable }, timestampAlignmentProcessedResultRowIndices );
                        _timestampAlignmentProcessedResultRowIndex = timestampAlignmentProcessedResultRowIndices[0];
                    }
                }

                // DateTime.MaxValue means every cursor is exhausted; nothing is added and the loop
                // condition then ends the merge.
                if ( processingTimestamp != DateTime.MaxValue )
                {
                    if ( IsTimestampFilteredGlobally( processingTimestamp ) )
                    {
                        // Moving one tick past the rejected timestamp lets the increments below
                        // skip every row at or before it. _lastProcessedTimestamp is left
                        // unchanged for filtered timestamps.
                        processingTimestamp = processingTimestamp.AddTicks( 1 );

                        if ( _timestampAlignmentColumn != null )
                        {
                            var timestampAlignmentProcessedResultRowIndices = new List<int> { _timestampAlignmentProcessedResultRowIndex };
                            IncrementResultSetsToTimestamp( processingTimestamp, new List<DataTable> { _timestampAlignmentColumn.ResultTable }, timestampAlignmentProcessedResultRowIndices );
                            _timestampAlignmentProcessedResultRowIndex = timestampAlignmentProcessedResultRowIndices[0];
                        }
                        IncrementResultSetsToTimestamp( processingTimestamp, _dataRequestResultSets, _dataRequestProcessedResultRowIndices );
                    }
                    else
                    {
                        DataRow newResultSetRow = _resultTable.NewRow();

                        // The row is kept only if some column supplied a value at this timestamp,
                        // the alignment column has a row here, or this is a duplicate pass.
                        if ( ProcessResultSetRow( newResultSetRow, processingTimestamp ) )
                        {
                            _resultTable.Rows.Add( newResultSetRow );
                            _previousResultRow = newResultSetRow;
                        }

                        _lastProcessedTimestamp = processingTimestamp;
                    }
                }

                // Carries the duplicate flag into the next pass, where the timestamp is reused.
                _processingDuplicateRow = _duplicateNextRowLocated;
            }

            _resultTable.EndLoadData();

            return _resultTable;
        }

        private bool ProcessResultSetRow( DataRow newResultSetRow, DateTime currentValidRowTimestamp )
        {
            newResultSetRow[ TIMESTAMP_COLUMN_INDEX ] = currentValidRowTimestamp;

            // Both results are computed before they are combined, so the alignment cursor advances
            // even when data columns already produced a value.
            bool didAddRowBeforeGlobalFilters = ProcessResultSetRowDataRequests( newResultSetRow, currentValidRowTimestamp );
            bool didAddRowBeforeTimestampAlignment = ProcessResultSetRowTimestampAlignment( currentValidRowTimestamp );

            if ( didAddRowBeforeGlobalFilters || didAddRowBeforeTimestampAlignment )
            {
                // Global filter columns write their own values only into rows that are kept.
                ProcessResultSetRowGlobalFilters( newResultSetRow, currentValidRowTimestamp );
                return true;
            }

            return false;
        }

        private bool ProcessResultSetRowTimestampAlignment( DateTime currentValidRowTimestamp )
        {
            bool returnValue = false;

            // The alignment cursor is not advanced on a duplicate pass, since its row for this
            // timestamp was consumed on the first pass.
            if ( !_processingDuplicateRow
                && _timestampAlignmentColumn != null
                && _timestampAlignmentColumn.ResultTable.Rows.Count > _timestampAlignmentProcessedResultRowIndex
                && currentValidRowTimestamp == Convert.ToDateTime( _timestampAlignmentColumn.ResultTable.Rows[ _timestampAlignmentProcessedResultRowIndex][TIMESTAMP_COLUMN_INDEX] ) )
            {
                _timestampAlignmentProcessedResultRowIndex++;
                returnValue = true;
            }

            // A duplicate pass always reports true so that the second row at a repeated timestamp
            // is kept.
            return returnValue || _processingDuplicateRow;
        }

        private void ProcessResultSetRowGlobalFilters( DataRow newResultSetRow, DateTime currentValidRowTimestamp )
        {
            for ( int i = 0; i < _globalFilterRequestColumns.Count; i++ )
            {
                // Each global filter writes its own alias and instance columns for this timestamp
                // into the row.
                _globalFilterRequestColumns[ i ].ProcessTimestamp( currentValidRowTimestamp, newResultSetRow );
            }
        }

        private bool ProcessResultSetRowDataRequests( DataRow newResultSetRow, DateTime currentValidRowTimestamp )
        {
            bool returnValue = false;

            for ( int dataRequestIdx = 0; dataRequestIdx < _dataRequestColumns.Count; dataRequestIdx++ )
            {
                DataTable resultSet = _dataRequestResultSets[ dataRequestIdx ];

                // The column's cursor is copied into a field, and the list entry is written back
                // only when the cursor moves.
                _processingResultRowIdx = _dataRequestProcessedResultRowIndices[ dataRequestIdx ];

                RequestColumn currentDataRequest = _dataRequestColumns[ dataRequestIdx ];

                // For an exhausted cursor, columns with a fill method and time dimensions are
                // treated as having a future row, so trailing gaps get filled. Null-fill data
                // columns are skipped and stay unassigned in the new row.
                if ( _processingResultRowIdx >= resultSet.Rows.Count )
                {
                    switch ( currentDataRequest.MissingValueFillMethod )
                    {
                        case MissingValueFillType.LastKnownValue:
                        case MissingValueFillType.ZeroValues:
                        case MissingValueFillType.OtherValue:
                            _processingDateTime = DateTime.MaxValue;
                            break;
                        default:
                            if ( currentDataRequest.RequestColumnType != ColumnType.TimeDimension )
                            {
                                continue;
                            }
                            _processingDateTime = DateTime.MaxValue;
                            break;
                    }
                }
                else
                {
                    _processingDateTime = Convert.ToDateTime( resultSet.Rows[ _processingResultRowIdx ][ TIMESTAMP_COLUMN_INDEX ] );
                }

                TimeDimensionRequestColumn currentTimeDimensionRequest = null;

                if ( currentDataRequest.RequestColumnType == ColumnType.TimeDimension )
                    currentTimeDimensionRequest = currentDataRequest as TimeDimensionRequestColumn;

                // The cursor row matches the current timestamp, so its value is read and the
                // cursor advances by one.
                if ( currentValidRowTimestamp == _processingDateTime )
                {
                    // Present value, add data to the row
                    if ( !_duplicateNextRowLocated && currentTimeDimensionRequest == null && _processingResultRowIdx < resultSet.Rows.Count - 1 )
                    {
                        var myDate = Convert.ToDateTime( resultSet.Rows[ _processingResultRowIdx + 1 ][ TIMESTAMP_COLUMN_INDEX ] );
                        _duplicateNextRowLocated = _processingDateTime == myDate;
                    }

                    // A row rejected by this column's series filters is consumed without writing a
                    // value or counting toward keeping the row.
                    if ( _dataRequestFilterRequestColumns.ContainsKey( currentDataRequest ) && IsTimestampFilteredForSeries( currentValidRowTimestamp, _dataRequestFilterRequestColumns[ currentDataRequest ] ) )
                    {
                        _dataRequestProcessedResultRowIndices[ dataRequestIdx ] = _processingResultRowIdx + 1;
                        continue;
                    }

                    newResultSetRow[ currentDataRequest.ColumnAlias ] = resultSet.Rows[ _processingResultRowIdx ][ currentDataRequest.ResultTableValueColumnIndex ];

                    _dataRequestProcessedResultRowIndices[ dataRequestIdx ] = _processingResultRowIdx + 1;
                    returnValue = true;
                }
                else
                {
                    // The cursor row is earlier than the current timestamp, as after a
                    // global-filter skip or rollback; one row is skipped per pass and no value is
                    // written.
                    if ( currentValidRowTimestamp > _processingDateTime )
                    {
                        _dataRequestProcessedResultRowIndices[ dataRequestIdx ] = _processingResultRowIdx + 1;
                        continue;
                    }

                    // The cursor row is later than the current timestamp, so the cursor stays put
                    // and the column's missing-value rule fills the cell.
                    if ( currentValidRowTimestamp < _processingDateTime )
                    {
                        // Future value exists- do not increment result set count (as it will be the same next result set)

                        if ( currentTimeDimensionRequest != null )
                        {
                            // Time dimension columns fill their own cell for timestamps between
                            // their rows.
                            currentTimeDimensionRequest.ProcessTimestamp( currentValidRowTimestamp, newResultSetRow );
                        }
                        else
                        {
                            switch ( currentDataRequest.MissingValueFillMethod )
                            {
                                case MissingValueFillType.ZeroValues:
                                    newResultSetRow[ currentDataRequest.ColumnAlias ] = 0;
                                    break;
                                case MissingValueFillType.LastKnownValue:
                                    // Reads the last kept output row, or the seed row from
                                    // BypassLastKnownValueData, which holds DBNull for columns
                                    // that had no earlier data.
                                    newResultSetRow[ currentDataRequest.ColumnAlias ] = _previousResultRow[ currentDataRequest.ColumnAlias ];
                                    break;
                                case MissingValueFillType.OtherValue:
                                    newResultSetRow[ currentDataRequest.ColumnAlias ] = currentDataRequest.MissingValueFillNumber;
                                    break;
                                default:
                                    newResultSetRow[ currentDataRequest.ColumnAlias ] = DBNull.Value;
                                    break;
                            }
                        }
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// A timestamp is rejected when any one global filter rejects it; with no global filters
        /// nothing is rejected.
        /// </summary>
        private bool IsTimestampFilteredGlobally( DateTime currentTimestamp )
        {
            for ( int i = 0; i < _globalFilterRequestColumns.Count; i++ )
            {
                if ( !_globalFilterRequestColumns[ i ].IsTimestampValidForFilter( currentTimestamp ) )
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Same rule as the global check, but over one column's series filters; entries that are
        /// not time dimension columns are ignored.
        /// </summary>
        private static bool IsTimestampFilteredForSeries( DateTime currentValidRowTimestamp, List<RequestColumn> seriesFilterRequestColumns )
        {
            for ( int i = 0; i < seriesFilterRequestColumns.Count; i++ )
            {
                var filter = seriesFilterRequestColumns[ i ] as TimeDimensionRequestColumn;
                if ( filter != null )
                {
                    if ( !filter.IsTimestampValidForFilter( currentValidRowTimestamp ) )
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// With isFilteredSet false it picks the earliest unread timestamp; with true it picks the
        /// latest. In this class it is called only with false.
        /// </summary>
        private DateTime GetNextValidTimestamp( List<DataTable> resultSets, List<int> processedRowIndices, bool isFilteredSet )
        {
            DateTime nextValidTimestamp = isFilteredSet ? DateTime.MinValue : DateTime.MaxValue;

            //
            // For sparse databases like Ion, the timestamp alignment result set can "get ahead" of all the other results due to the sparse nature of the underlying DB.
            // Hence, we also would want to treat the timestamp alignment result set as a potential source for the next timestamp.
            //
            if ( _timestampAlignmentColumn != null && _timestampAlignmentColumn.ResultTable.Rows.Count > _timestampAlignmentProcessedResultRowIndex )
            {
                // The alignment row seeds the candidate so that a timestamp present only in the
                // alignment table is still visited.
                nextValidTimestamp = Convert.ToDateTime( _timestampAlignmentColumn.ResultTable.Rows[ _timestampAlignmentProcessedResultRowIndex][TIMESTAMP_COLUMN_INDEX] );
            }

            for ( int i = 0; i < resultSets.Count; i++ )
            {
                if ( resultSets[ i ].Rows.Count > processedRowIndices[ i ] )
                {
                    DateTime resultSetTimestamp = Convert.ToDateTime( resultSets[ i ].Rows[ processedRowIndices[ i ] ][ TIMESTAMP_COLUMN_INDEX ] );

                    if ( isFilteredSet )
                    {
                        if ( resultSetTimestamp > nextValidTimestamp )
                        {
                            nextValidTimestamp = resultSetTimestamp;
                        }
                    }
                    else if ( resultSetTimestamp < nextValidTimestamp )
                    {
                        nextValidTimestamp = resultSetTimestamp;
                    }
                }
            }

            // Turns the DateTime.MinValue starting value of the latest-timestamp mode into the
            // exhausted marker when no rows remain.
            if ( nextValidTimestamp == DateTime.MinValue )
            {
                nextValidTimestamp = DateTime.MaxValue;
            }

            return nextValidTimestamp;
        }

        /// <summary>
        /// Moves each cursor forward past rows strictly earlier than the target;
        /// processedRowIndices must be parallel to resultSets, and null tables are left alone.
        /// </summary>
        private static void IncrementResultSetsToTimestamp( DateTime incrementToTimestamp, List<DataTable> resultSets, List<int> processedRowIndices )
        {
            if ( resultSets == null || resultSets.Count == 0 ) return;

            for ( int resultSetIdx = 0; resultSetIdx < resultSets.Count; resultSetIdx++ )
            {
                DataTable currentResultTable = resultSets[ resultSetIdx ];

                if ( currentResultTable != null )
                {
                    int processedRowIndex = processedRowIndices[ resultSetIdx ];

                    while ( processedRowIndex < currentResultTable.Rows.Count && incrementToTimestamp > Convert.ToDateTime( currentResultTable.Rows[ processedRowIndex ][ TIMESTAMP_COLUMN_INDEX ] ) )
                    {
                        processedRowIndex++;
                    }

                    processedRowIndices[ resultSetIdx ] = processedRowIndex;
                }
            }
        }

        private static void DecrementResultSetsToTimestamp( DateTime rollbackToTimestamp, List<DataTable> resultSets, List<int> processedRowIndices )
        {
            // Passing ColumnType.None makes the rollback apply to every table in the list.
            DecrementResultSetsToTimestamp( rollbackToTimestamp, resultSets, processedRowIndices, new List<RequestColumn>(), ColumnType.None );
        }

        /// <summary>
        /// Moves each cursor back until it points at a row at or before the target, stopping at 0.
        /// Example: rows 10:00, 10:15 and 10:30 with the cursor at 3 and a target of 10:20 go 3 to
        /// 2 to 1, stopping on 10:15.
        /// </summary>
        private static void DecrementResultSetsToTimestamp( DateTime rollbackToTimestamp, List<DataTable> resultSets, List<int> processedRowIndices, List<RequestColumn> resultSetColumns, ColumnType columnTypeFilter )
        {
            if ( resultSets == null || resultSets.Count == 0 ) return;

            for ( int resultSetIdx = 0; resultSetIdx < resultSets.Count; resultSetIdx++ )
            {
                // Tables are skipped only when a type filter is given, the column list is present
                // and the same length as the tables, and this column's type differs.
                if ( columnTypeFilter == ColumnType.None || resultSetColumns == null || resultSetColumns.Count != resultSets.Count || resultSetColumns[ resultSetIdx ].RequestColumnType == columnTypeFilter )
                {
                    DataTable currentResultTable = resultSets[ resultSetIdx ];

                    if ( currentResultTable != null )
                    {
                        int processedRowIndex = processedRowIndices[ resultSetIdx ];

                        while ( processedRowIndex > 0 && ( processedRowIndex >= currentResultTable.Rows.Count || rollbackToTimestamp < Convert.ToDateTime( currentResultTable.Rows[ processedRowIndex ][ TIMESTAMP_COLUMN_INDEX ] ) ) )
                        {
                            processedRowIndex--;
                        }

                        processedRowIndices[ resultSetIdx ] = processedRowIndex;
                    }
                }
            }
        }

        /// <summary>
        /// An entry is created only for a column that has series filters, so ContainsKey in the
        /// data pass means the column has filters.
        /// </summary>
        private void CreateFilterSet( RequestColumn rc )
        {
            foreach ( TimeDimensionRequestColumn requestColumn in rc.SeriesFilters )
            {
                if ( !_dataRequestFilterRequestColumns.ContainsKey( rc ) )
                    _dataRequestFilterRequestColumns.Add( rc, new List<RequestColumn>() );

                _dataRequestFilterRequestColumns[ rc ].Add( requestColumn );
            }
        }

        /// <summary>
        /// When using the last known value data fill method, read if there is any previously known data from before the data request mintime. 
        /// </summary>
        private void BypassLastKnownValueData()
        {
            // Built from the output schema so LastKnownValue lookups before the first kept row
            // have a row to read from.
            _previousResultRow = _resultTable.NewRow();

            for ( int dataRequestIdx = 0; dataRequestIdx < _dataRequestResultSets.Count; dataRequestIdx++ )
            {
                if ( _dataRequestColumns[ dataRequestIdx ].MissingValueFillMethod == MissingValueFillType.LastKnownValue )
                {
                    // Only the first row of each LastKnownValue column is checked; if it lies
                    // before the column's adjusted start, its value seeds the fill and the cursor
                    // skips it so it is not emitted.
                    if ( _dataRequestResultSets[ dataRequestIdx ].Rows.Count > 0 && Convert.ToDateTime( _dataRequestResultSets[ dataRequestIdx ].Rows[ 0 ][ TIMESTAMP_COLUMN_INDEX ] ) < DataRequest.GetAdjustedStartTimestamp( _dataRequestColumns[ dataRequestIdx ].TimeRangeStart ) )
                    {
                        _previousResultRow[ _dataRequestColumns[ dataRequestIdx ].ColumnAlias ] = _dataRequestResultSets[ dataRequestIdx ].Rows[ 0 ][ _dataRequestColumns[ dataRequestIdx ].ResultTableValueColumnIndex ];
                        _dataRequestProcessedResultRowIndices[ dataRequestIdx ]++;
                    }
                }
            }
        }
    }
}
