using System;
using System.Collections.Generic;
using Framework.Interfaces.Hierarchy;

namespace Framework.Common.Hierarchy
{
    /// <summary>
    /// Visits a hierarchy view node and its descendants, depth first, parents before children.
    /// </summary>
    public class HierarchyNodeVisitor
    {
        private readonly IHierarchyNavigator _navigator;
        private readonly Action<HierarchyVisitArgument> _visit;

        /// <param name="navigator">Gives the children of a node whose children are not populated.</param>
        /// <param name="visit">Called for each node; it may set <see cref="HierarchyVisitArgument.FinishBranch"/> to skip the node's children.</param>
        public HierarchyNodeVisitor(IHierarchyNavigator navigator, Action<HierarchyVisitArgument> visit)
        {
            if (navigator == null)
            {
                throw new ArgumentNullException("navigator");
            }

            if (visit == null)
            {
                throw new ArgumentNullException("visit");
            }

            _navigator = navigator;
            _visit = visit;
        }

        public void VisitNodes(HierarchyViewNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // One list is shared by the whole walk. At any moment it holds the nodes from the
            // starting node down to the current one.
            Visit(node, new List<HierarchyViewNode>());
        }

        private void Visit(HierarchyViewNode node, List<HierarchyViewNode> path)
        {
            path.Add(node);
            // CurrentPath is a read-only view over the shared list, not a copy. It changes as the
            // walk goes on, so a visitor that keeps the path must copy it.
            var argument = new HierarchyVisitArgument(node, path.AsReadOnly());
            _visit(argument);

            if (!argument.FinishBranch)
            {
                // Populated children are used as they are; otherwise the navigator is asked. A
                // null result from either is treated as no children.
                var children = node.ChildrenPopulated ? node.Children : _navigator.GetChildNodes(node);
                foreach (var child in children ?? new HierarchyViewNode[0])
                {
                    Visit(child, path);
                }
            }

            // Removing this node after its subtree restores the path before the next sibling is
            // visited. Recursion depth equals the depth of the tree.
            path.RemoveAt(path.Count - 1);
        }
    }

    /// <summary>
    /// The node being visited and the path to it.
    /// </summary>
    public class HierarchyVisitArgument
    {
        public HierarchyVisitArgument(HierarchyViewNode viewNode, IList<HierarchyViewNode> currentPath)
        {
            ViewNode = viewNode;
            CurrentPath = currentPath;
        }

        public HierarchyViewNode ViewNode { get; private set; }

        /// <summary>
        /// Gets the nodes from the first visited node down to this one.
        /// </summary>
        public IList<HierarchyViewNode> CurrentPath { get; private set; }

        /// <summary>
        /// Gets or sets whether the children of this node are not to be visited.
        /// </summary>
        public bool FinishBranch { get; set; }
    }
}
