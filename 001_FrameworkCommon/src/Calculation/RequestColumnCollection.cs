using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text;



namespace Framework.Common.Calculation
{
    /// <summary>
    /// RequestColumnCollection is a Generic.Collection of RequestColumns, which represent data requested in a single request.
    /// This extends the Generic.Collection class in that it provides more details in regard to GetDependentRequests.
    /// </summary>
    [Serializable]
    public class RequestColumnCollection : Collection<RequestColumn>
    {
        /// <summary>
        /// Retrieves the non calculated data requests from this collection in the order that they were inserted.
        /// </summary>
        public RequestColumnCollection GetDataRequests()
        {
            return GetRequestColumns( ColumnType.Data );
        }

        /// <summary>
        /// Retrieves the timestamp column request for this data request, in cases where a request has a combination of disparate intervals.
        /// If no secondary timestamp column is in use, this routine will return null.
        /// </summary>
        public TimestampAlignmentColumn GetTimestampRequest()
        {
            // Yields null when there is no Timestamp column, and also when that column is not a
            // TimestampAlignmentColumn.
            return this.Where( rc => rc.RequestColumnType == ColumnType.Timestamp ).Select( rc => rc as TimestampAlignmentColumn ).FirstOrDefault();
        }

        /// <summary>
        /// Retrieves the calculated column requests from the data requests in the order that they were inserted.
        /// </summary>
        public RequestColumnCollection GetCalculatedRequests()
        {
            return GetRequestColumns( ColumnType.Calculated );
        }

        /// <summary>
        /// Retrieves the time dimension column requests from the data requests in the order that they were inserted.
        /// </summary>
        public RequestColumnCollection GetDimensionRequests()
        {
            return GetRequestColumns( ColumnType.TimeDimension );
        }

        /// <summary>
        /// This method goes through columns which have calculated values and based on the dependencies between, builds a RequestColumnCollection in the order
        /// in which the columns should be calculated. Without doing this, the rendering engine will fail because some columns are dependent on other ones.
        /// This method must use a recursive call in order to process the columns in the proper dependency order.
        /// </summary>
        public RequestColumnCollection GetDependentRequestsInOrder()
        {
            var nodeList = new Dictionary<string, RequestColumnDependencyGraphNode>();
            var allPossibleRequestFieldNames = new StringBuilder();

            foreach (RequestColumn column in this)
            {
                // Data and calculated aliases alike go into the pattern, so an expression can
                // refer to either kind.
                allPossibleRequestFieldNames.Append( column.ColumnAlias );
                allPossibleRequestFieldNames.Append( "|" );
            }

            // An empty collection returns here, before the trailing separator is removed from what
            // would be a zero-length builder.
            if ( allPossibleRequestFieldNames.Length <= 0 ) return new RequestColumnCollection();

            // The lookarounds force whole-word matches. With aliases Temp and TempAvg, "TempAvg *
            // 2" yields only TempAvg, because Temp followed by "A" fails the lookahead.
            string fieldRegex = @"(?<!\w)(?:" + allPossibleRequestFieldNames.Remove( allPossibleRequestFieldNames.Length - 1, 1 ).ToString() + @")(?!\w)";


            foreach ( var column in GetCalculatedRequests() )
            {
                var calculatedColumn = ( CalculatedRequestColumn )column;
                var node = new RequestColumnDependencyGraphNode( column );
                foreach ( Match match in Regex.Matches( calculatedColumn.Expression, fieldRegex ) )
                {
                    // Each occurrence is recorded, including aliases of data columns, which get no
                    // node in nodeList.
                    node.Prerequisites.Add( match.ToString() );
                }
                // A duplicate calculated alias makes Add throw ArgumentException.
                nodeList.Add( column.ColumnAlias, node );
            }

            RequestColumnCollection dependencyList = new RequestColumnCollection();

            foreach ( RequestColumnDependencyGraphNode node in nodeList.Values )
            {
                // Every calculated column is passed once as a starting point, together with the
                // shared result list and node map.
                RequestColumnDependencyGraphNode.RegisterDependencies( dependencyList, nodeList, node.Column.ColumnAlias );
            }

            return dependencyList;
        }

        /// <summary>
        /// Returns the request column matching the displayname passed in- or null if it's not found.
        /// </summary>
        public RequestColumn GetRequestColumnByDisplayName( string columnDisplayName )
        {
            // The match is exact and case-sensitive. When several columns share a display name,
            // the first inserted wins.
            return this.FirstOrDefault( rc => rc.DisplayName == columnDisplayName );
        }

        /// <summary>
        /// Returns a list that only contains RequestColumns that are of type columnType passed in.
        /// </summary>
        /// <param name="columnType">The column type to filter to.</param>
        public RequestColumnCollection GetRequestColumns( ColumnType columnType )
        {
            RequestColumnCollection matchedRequestColumns = new RequestColumnCollection();

            // Insertion order is kept. The new collection holds the same column objects.
            foreach ( RequestColumn rc in this.Where( rc => rc.RequestColumnType == columnType ) )
            {
                matchedRequestColumns.Add( rc );
            }

            return matchedRequestColumns;
        }
    }
}
