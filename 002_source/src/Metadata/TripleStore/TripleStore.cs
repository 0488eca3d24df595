using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Framework.Interfaces.Metadata.TripleStore
{
	#region Generic Resource

	/// <summary>
	///   The base class of all resources available in the metadata triple store.
	///   It can be a specific resource provided by a module, or it can be a
	///   so-called "literal" value.
	/// </summary>
	/// <remarks>
	///   A LITERAL is a resource that represents a specific value and is not namespaced
	///   in any way. For example, the string "Radius" is a proper object for a triple's
	///   Object member.  A LITERAL is therefore useful to describe THE ONE AND ONLY PLACE
	///   a particular value is mentioned.
	///
	///   I.e., if "Radius" makes sense as a generic predicate to describe something in the
	///   universe, it should be a RESOURCE. However, what exactly is the value of that radius
	///   value wouldn't be a shareable resource, so it would be a LITERAL.
	///
	///   Sine Resources and Literals are so similar, they derive from a common base class.
	///   When that class's properties are appropriate to Resources, they're defined here
	///   in the base.  For example, ToString() concatenates the _namespace with the name,
	///   returning exactly what would be a resource.
	/// </remarks>
	public abstract class GenericResource : IEquatable<GenericResource>
	{
		[SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Intent is to give sublcasses the option of showing/hiding the property.")]
		protected string _namespace;

		[SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Intent is to give sublcasses the option of showing/hiding the property.")]
		protected string _name;

		#region Constructors

		protected GenericResource()
		{
			_namespace = string.Empty;
			_name = string.Empty;
		}

		/// <summary>
		/// Stores both values as given. A null or empty namespace makes the resource a literal.
		/// </summary>
		protected GenericResource(string @namespace, string name)
		{
			_namespace = @namespace;
			_name = name;
		}

		#endregion


		public bool IsLiteral
		{
			get { return IsLiteralNamespace(_namespace); }
		}

		public ObjectIdentity GetIdentity()
		{
			return new ObjectIdentity(_namespace, _name);
		}

		/// <summary>
		/// A null or empty namespace yields a Literal holding name. Any other namespace yields a
		/// Resource.
		/// </summary>
		public static GenericResource GetSpecificResource(string @namespace, string name)
		{
			if(IsLiteralNamespace(@namespace))
			{
				return new Literal(name);
			}
			return new Resource(@namespace, name);
		}

		private static bool IsLiteralNamespace(string @namespace)
		{
			return string.IsNullOrEmpty(@namespace);
		}


		#region Equality, Hashcode, ToString

		/// <summary>
		/// Hashes the ToString text, so resources with equal text share a hash.
		/// </summary>
		public override int GetHashCode()
		{
			return this.ToString().GetHashCode();
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as GenericResource);
		}

		/// <summary>
		/// Two nulls are equal. A single null is unequal, because Equals returns false for null.
		/// </summary>
		public static bool operator ==(GenericResource left, GenericResource right)
		{
			bool retVal = false;

			if(!ReferenceEquals(left, null))
			{
				retVal = left.Equals(right);
			}
			else if(!ReferenceEquals(right, null))
			{
				retVal = right.Equals(left);
			}
			else
			{
				retVal = true;
			}

			return retVal;
		}

		public static bool operator !=(GenericResource left, GenericResource right)
		{
			return !(left == right);
		}

		/// <summary>
		/// Compares namespace and name joined without a separator, so ("ab","c") equals ("a","bc").
		/// </summary>
		public bool Equals(GenericResource other)
		{
			bool retVal = false;

			// This check goes through the overloaded operators. It terminates because Equals(null)
			// returns false.
			if(other != null)
			{
				ObjectIdentity myId = this.GetIdentity();
				ObjectIdentity otherId = other.GetIdentity();
				retVal = myId.FullName == otherId.FullName;
			}

			return retVal;
		}

		/// <summary>
		/// Literals print as LITERAL=[value]. Resources print the namespace immediately followed by
		/// the name.
		/// </summary>
		public override string ToString()
		{
			string result = string.Empty;

			if(!IsLiteral)
			{
				result = string.Format("{0}{1}", _namespace, _name);
			}
			else
			{
				result = string.Format("LITERAL=[{0}]", _name);
			}

			return result;
		}

		#endregion
	}

	#endregion

	#region Literal

	/// <summary>
	///   A class to describe a LITERAL, as described by the GenericResource
	///   base class.
	/// </summary>
	public class Literal : GenericResource
	{
		/// <summary>
		/// The base constructor sets an empty namespace, which marks this as a literal.
		/// </summary>
		public Literal(string value)
		{
			_name = value;
		}

		public string Value
		{
			get { return _name; }
			set { _name = value; }
		}
	}

	#endregion

	#region Object Identity

	public class ObjectIdentity
	{
		#region Constructors

		public ObjectIdentity(string @namespace, string name)
		{
			Namespace = @namespace;
			Name = name;
		}

		#endregion

		#region Properties

		public string Namespace { get; private set; }

		public string Name { get; private set; }

		/// <summary>
		/// No separator is inserted: "ns/" plus "x" gives "ns/x".
		/// </summary>
		public string FullName
		{
			get { return Namespace + Name; }
		}

		#endregion
	}

	#endregion

	#region Resource

	/// <summary>
	///   A class to describe a RESOURCE, as described by the GenericResource
	///   base class.
	/// </summary>
	public class Resource : GenericResource
	{
		public Resource(string @namespace, string name)
		{
			_namespace = @namespace;
			_name = name;
		}

		public string Namespace
		{
			get { return _namespace; }
			set { _namespace = value; }
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}
	}

	#endregion

	#region Triple

	public class Triple : IEquatable<Triple>
	{
		#region Constructors

		public Triple()
			: this(null, null, null) {}

		/// <summary>
		/// MinValue and MaxValue leave the time range open at both ends.
		/// </summary>
		public Triple(Resource subject, Resource predicate, GenericResource tripleObject)
			: this(subject, predicate, tripleObject, DateTimeOffset.MinValue, DateTimeOffset.MaxValue) {}

		public Triple(Resource subject, Resource predicate, GenericResource tripleObject, DateTimeOffset startTime, DateTimeOffset endTime)
		{
			Subject = subject;
			Predicate = predicate;
			Object = tripleObject;
			StartTime = startTime;
			EndTime = endTime;
		}

		#endregion

		#region Properties

		public Resource Subject { get; set; }

		public Resource Predicate { get; set; }

		public GenericResource Object { get; set; }

		public DateTimeOffset StartTime { get; set; }

		public DateTimeOffset EndTime { get; set; }

		/// <summary>
		/// Object must be set before this is read.
		/// </summary>
		public bool IsLiteral
		{
			get { return Object.IsLiteral; }
		}

		#endregion

		#region Equality, Hashcode, ToString

		/// <summary>
		/// XORs the same fields that Equals compares, so equal triples hash alike. Null parts
		/// contribute zero.
		/// </summary>
		public override int GetHashCode()
		{
			return 55 ^ (ReferenceEquals(Subject, null) ? 0 : Subject.GetHashCode())
				^ (ReferenceEquals(Predicate, null) ? 0 : Predicate.GetHashCode())
				^ (ReferenceEquals(Object, null) ? 0 : Object.GetHashCode())
				^ StartTime.GetHashCode()
				^ EndTime.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			Triple triple = obj as Triple;
			return Equals(triple);
		}

		public static bool operator ==(Triple left, Triple right)
		{
			bool retVal = false;

			if(!ReferenceEquals(left, null))
			{
				retVal = left.Equals(right);
			}
			else if(!ReferenceEquals(right, null))
			{
				retVal = right.Equals(left);
			}
			else
			{
				retVal = true;
			}

			return retVal;
		}

		public static bool operator !=(Triple left, Triple right)
		{
			return !(left == right);
		}

		public bool Equals(Triple other)
		{
			bool retVal = false;

			if(other != null)
			{
				// Subject, Predicate and Object are compared through GenericResource equality, not
				// by reference.
				retVal = ReferenceEquals(this, other) || (Subject == other.Subject && Predicate == other.Predicate && Object == other.Object && StartTime == other.StartTime && EndTime == other.EndTime);
			}

			return retVal;
		}

		public override string ToString()
		{
			string subj = ReferenceEquals(Subject, null) ? "<none>" : Subject.ToString();
			string pred = ReferenceEquals(Predicate, null) ? "<none>" : Predicate.ToString();
			string obj = ReferenceEquals(Object, null) ? "<none>" : Object.ToString();

			// Open ends print as empty text, e.g. "ns/s --ns/p--> LITERAL=[5] ( ... )".
			string start = StartTime == DateTimeOffset.MinValue ? "" : StartTime.ToString();
			string end = EndTime == DateTimeOffset.MaxValue ? "" : EndTime.ToString();

			string result = string.Format("{0} --{1}--> {2} ({3} ... {4})", subj, pred, obj, start, end);
			return result;
		}

		#endregion
	}

	#endregion

	#region Triple Collection

	/// <summary>
	/// Has set semantics, so adding a triple equal to one already held does nothing. A triple's
	/// fields must not change while it is held, or hash lookups miss it.
	/// </summary>
	public class TripleCollection : IEnumerable<Triple>
	{
		private readonly HashSet<Triple> _triples;

		#region Constructors

		public TripleCollection()
		{
			_triples = new HashSet<Triple>();
		}

		public TripleCollection(IEnumerable<Triple> newTriples)
		{
			_triples = new HashSet<Triple>();
			AddRange(newTriples);
		}

		#endregion

		public void Add(Triple triple)
		{
			if(ReferenceEquals(triple, null))
			{
				throw new ArgumentNullException("triple");
			}
			_triples.Add(triple);
		}

		public bool Remove(Triple triple)
		{
			if(ReferenceEquals(triple, null))
			{
				throw new ArgumentNullException("triple");
			}
			return _triples.Remove(triple);
		}

		public bool Contains(Triple triple)
		{
			if(ReferenceEquals(triple, null))
			{
				throw new ArgumentNullException("triple");
			}
			return _triples.Contains(triple);
		}

		public int Count
		{
			get { return _triples.Count; }
		}

		/// <summary>
		/// Not atomic: a null element throws after the earlier elements have been added.
		/// </summary>
		public void AddRange(IEnumerable<Triple> tripleCollection)
		{
			if(tripleCollection == null)
			{
				throw new ArgumentNullException("tripleCollection");
			}
			foreach(Triple triple in tripleCollection)
			{
				Add(triple);
			}
		}

		/// <summary>
		/// Order comes from the HashSet and carries no meaning.
		/// </summary>
		public IEnumerator<Triple> GetEnumerator()
		{
			return _triples.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	#endregion
}
