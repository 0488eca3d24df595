using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;


namespace Framework.Common.Calculation
{
    /// <summary>
    /// This class provides a graph node type that is present in the dependencies for this object.
    /// It has a connected RequestColumn as well as prerequisites.
    /// </summary>
    public class RequestColumnDependencyGraphNode
    {
        /// <summary>
        /// Constructs a new RequestColumnDependencyGraphNode with a specific request column.
        /// </summary>
        /// <param name="newColumn">The column to add to the node.</param>
        public RequestColumnDependencyGraphNode( RequestColumn newColumn )
        {
            Column = newColumn;
            Visited = false;
            Rendered = false;
            // Prerequisites are column aliases and must match the keys of the node dictionary
            // passed to RegisterDependencies.
            Prerequisites = new Collection<string>();
        }

        /// <summary>
        /// The request column associated with the current node.
        /// </summary>
        public RequestColumn Column { get; private set; }

        /// <summary>
        /// Indicates whether or not this node has been visited.
        /// </summary>
        public bool Visited { get; set; }

        /// <summary>
        /// Indicates whether or not the current column has been rendered.
        /// </summary>
        public bool Rendered { get; set; }

        /// <summary>
        /// Returns a list of columns (by alias) that are the prerequisites (child nodes) for this node.
        /// </summary>
        public Collection<string> Prerequisites { get; private set; }

        /// <summary>
        /// This method registers the dependencies for a specific node in the global graph, working recursively to get the final values.
        /// This code first handles the dependent requests to this one, then finally adds the node itself to the data request collection return value.
        /// This solution is much less memory concensuros than creating sub request collections.
        /// </summary>
        /// <param name="columnCollection">Running collection of columns so far.</param>
        /// <param name="nodeList">Global node list which has all columns calculated up to date.</param>
        /// <param name="requisiteColumnName">The column alias that is the requisite.</param>
        public static void RegisterDependencies( RequestColumnCollection columnCollection, Dictionary<string, RequestColumnDependencyGraphNode> nodeList, string requisiteColumnName )
        {
            if ( columnCollection == null ) throw new ArgumentNullException( "columnCollection" );

            if ( nodeList == null ) throw new ArgumentNullException( "nodeList" );

            // An alias with no node is skipped silently. A null alias makes ContainsKey throw.
            if ( nodeList.ContainsKey( requisiteColumnName ) )
            {
                RequestColumnDependencyGraphNode requisiteNode = nodeList[ requisiteColumnName ];
                // Rendered nodes are already in the collection, so each column is added at most
                // once.
                if ( !requisiteNode.Rendered )
                {
                    // Visited but not yet Rendered means the node is on the current recursion
                    // path, which is a cycle.
                    if ( requisiteNode.Visited )
                    {
                        throw new CalculationException( string.Format( "Circular reference in data column requests ({0}).", requisiteNode.Column.DisplayName ) );
                    }
                    // Marked before recursing so that a path leading back to this node is detected
                    // as a cycle.
                    requisiteNode.Visited = true;
                    foreach ( var requisiteRequest in requisiteNode.Prerequisites )
                    {
                        RegisterDependencies( columnCollection, nodeList, requisiteRequest );
                    }
                    // Added only after all prerequisites, so every column follows the columns it
                    // depends on.
                    columnCollection.Add( requisiteNode.Column );
                    requisiteNode.Rendered = true;
                }
            }
        }
    }
}
