/*
 * A serializable data-contract tree node that holds a display name, a context string, child nodes,
 * team ids and topic ids. Nodes nest through Children to form a hierarchy of any depth. The child
 * collection is built lazily, so reading Children never returns null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Framework.Interfaces.Hierarchy
{
	[DataContract(Namespace = "http://contracts.example/power/services/2012/01/Hierarchy", Name = "DisplayNode")]
	[Serializable]
	public class DisplayNode
	{
		private Collection<DisplayNode> _children;

		public DisplayNode()
		{
			// TopicIds starts as an empty set, but TeamIds has no initializer and stays null until
			// it is assigned.
			TopicIds = new HashSet<long>();
		}

		#region Public Methods

		public override string ToString()
		{
			// Only a null Name gets the placeholder. An empty Name is returned as is.
			return Name ?? "<not named>";
		}

		#endregion

		#region Public Properties

		[DataMember(Name = "Name", Order = 0)]
		public string Name { get; set; }

		[DataMember(Name = "Context", Order = 0)]
		public string Context { get; set; }

		[DataMember(Name = "Children", Order = 0)]
		public Collection<DisplayNode> Children
		{
			// The collection is created on first read and reused after that, so every later read
			// returns the same instance.
			get { return _children ?? (_children = new Collection<DisplayNode>()); }
		}

		[DataMember(Name = "TeamIds", Order = 0)]
		public IEnumerable<Guid> TeamIds { get; set; }

		[DataMember(Name = "TopicIds", Order = 0)]
		[SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
		public HashSet<long> TopicIds { get; set; }

		#endregion

	}
}
