/*
 * Holds the time/value samples of one topic, keyed by a long topic id, and exposes them for
 * enumeration, indexing and time-range filtering; every accessor works on the Values list. The
 * lock used by Add is created by every constructor and again after deserialization.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Framework.Interfaces.CommonDataStructures
{
	[Serializable]
	[DataContract(Namespace = "http://application-modules.com/power/services/2012/01/CommonDataStructures", Name = "TopicDataCollection")]
	public class TopicDataCollection : IEnumerable<TimeValuePair>
	{
		[DataMember(Name = "TopicId", Order = 0)]
		public long TopicId { get; set; }

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
		[DataMember(Name = "Values", Order = 0)]
		public Collection<TimeValuePair> Values { get; set; }

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
		[DataMember(Name = "_values", Order = 0)]
		public Collection<TimeValuePair> _values;

		private object _addSyncObject;

		public IEnumerator<TimeValuePair> GetEnumerator()
		{
			return Values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return Values.GetEnumerator();
		}

		public TopicDataCollection()
		{
			Initialize();
		}

		/// <summary>
		/// Deserialization does not run the constructor, so this rebuilds the lock that Add needs.
		/// </summary>
		[OnDeserialized]
		private void Initialize(StreamingContext context)
		{
			Initialize();
		}

		private void Initialize()
		{
			_addSyncObject = new object();
		}

		/// <summary>
		/// Only this constructor creates the Values list; the parameterless one leaves it unset.
		/// </summary>
		public TopicDataCollection(long topicId) : this()
		{
			Values = new Collection<TimeValuePair>();

			TopicId = topicId;
		}

		public long Count { get { return Values.Count; } }

		public TimeValuePair this[int index] { get { return Values[index]; } set { Values[index] = value; } }

		public void Add(TimeValuePair value)
		{
			lock (_addSyncObject)
			{
				Values.Add(value);
			}
		}

		/// <summary>
		/// Returns a snapshot: the matching pairs are copied into a new list, so later Adds do not
		/// show up in it. Between decides whether the end points count.
		/// </summary>
		public ReadOnlyCollection<TimeValuePair> GetSampleValues(Timestamp startDate, Timestamp endDate)
		{
			return Values.Where(v => v.TimestampUtc.Between(startDate, endDate)).ToList().AsReadOnly();
		}
	}
}
