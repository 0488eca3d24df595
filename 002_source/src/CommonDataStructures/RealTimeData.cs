/*
 * Keeps real-time values in a list and finds them by device and topic id with a linear search that
 * returns the first match. GetValue and the two-key indexer throw when nothing matches, while
 * TryGetValue reports a miss through its return value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;

namespace Framework.Interfaces.CommonDataStructures {
	/// <summary>
	/// The values.
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "http://contracts.example/power/services/2012/01/CommonDataStructures", Name = "RealTimeData")]
	[SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
	public class RealTimeData : IEnumerable<RealTimeValue> {
		#region Properties
		/// <summary>
		/// The values. *Note, <see cref="Values"/> can also validly contain no values.
		/// </summary>
		[DataMember(Name = "Values", Order = 0)]
		[SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
		[SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
		public List<RealTimeValue> Values { get; set; }

		#endregion

		#region Public Methods
		public RealTimeData() {
			Values = new List<RealTimeValue>();
		}

		public RealTimeValue GetValue(long deviceId, long topicId) {
			// If a device and topic pair was added more than once, only the first matching entry
			// is returned.
			var v = Values.FirstOrDefault(v1 => v1.DeviceId == deviceId && v1.TopicId == topicId);
			if (v == null) {
				throw new ArgumentException("No real time value exists for the specified device and topic.");
			}
			return v;
		}

		public bool TryGetValue(long deviceId, long topicId, out RealTimeValue value) {
			value = Values.FirstOrDefault(v1 => v1.DeviceId == deviceId && v1.TopicId == topicId);

			return value != null;
		}

		[SuppressMessage("Microsoft.Design", "CA1023:IndexersShouldNotBeMultidimensional")]
		public RealTimeValue this[long deviceId, long topicId] {
			get {
				return GetValue(deviceId, topicId);
			}
		}

		/// <summary>
		/// Null is rejected, so the searches can read DeviceId on every entry. Duplicates are not
		/// checked.
		/// </summary>
		public void Add(RealTimeValue value) {
			if (value == null) {
				throw new ArgumentNullException("value");
			}
			Values.Add(value);
		}

		public int Count() {
			int count = 0;
			// Values has a public setter and may be null here, in which case Count reports 0.
			if (Values != null) {
				count = Values.Count();
			}

			return count;
		}

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Enumerates the list in insertion order.
		/// </summary>
		public IEnumerator<RealTimeValue> GetEnumerator() {
			return Values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		#endregion
	}
}
