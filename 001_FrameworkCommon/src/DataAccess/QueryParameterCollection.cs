/*
 * Ordered list of QueryParameter objects whose names are unique, compared with case-sensitive
 * ordinal string equality. Add checks the name through Contains before storing, and Contains and
 * Remove both search with a predicate built by GetFindNamePredicate.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Framework.Common.DataAccess
{
	public class QueryParameterCollection : IEnumerable<QueryParameter>
    {
        private readonly List<QueryParameter> _Parameters;

        public QueryParameterCollection()
        {
            _Parameters = new List<QueryParameter>();
        }

        public IEnumerator<QueryParameter> GetEnumerator()
        {
            return _Parameters.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(QueryParameter item)
        {
            if (item == null) throw new ArgumentNullException("item");
            // Duplicates are rejected: after "@Id" is added, adding "@Id" again throws, while
            // "@id" is accepted. A null or empty name fails inside Contains with
            // ArgumentException.
            if (Contains(item.Name)) throw new ArgumentException("A parameter with the name '" + item.Name + "' already exists.", "item");
            _Parameters.Add(item);
        }

        public void AddRange(params QueryParameter[] parameters)
        {
            if (parameters == null) throw new ArgumentNullException("parameters");
            // Parameters are added one at a time, so when a later entry is a duplicate, the
            // earlier ones stay in the collection.
            foreach (QueryParameter parameter in parameters)
            {
                Add(parameter);
            }
        }

        public void Clear()
        {
            _Parameters.Clear();
        }

        public bool Contains(string parameterName)
        {
            if (String.IsNullOrEmpty(parameterName)) throw new ArgumentException(FrameworkCommonResources.ArgumentMustHaveValue, "parameterName");
            return (_Parameters.Find(GetFindNamePredicate(parameterName)) != null);
        }

        public bool Remove(string parameterName)
        {
            if (String.IsNullOrEmpty(parameterName)) throw new ArgumentException(FrameworkCommonResources.ArgumentMustHaveValue, "parameterName");
            // Returns true when at least one parameter with that name was removed.
            return (_Parameters.RemoveAll(GetFindNamePredicate(parameterName)) != 0);
        }

        public QueryParameter GetOutputParameter()
        {
            return (_Parameters.Find(item => item.Direction == System.Data.ParameterDirection.Output));
        }

        public int Count { get { return _Parameters.Count; } }

        private static Predicate<QueryParameter> GetFindNamePredicate(string parameterName)
        {
            var matcher = new MatchQueryParameterName { NameToMatch = parameterName };
            return matcher.Predicate;
        }

        /// <summary>
        /// Holds the name for the predicate; the getter is private, so the name can only be set
        /// from outside.
        /// </summary>
        private class MatchQueryParameterName
        {
            public string NameToMatch { private get; set; }
            public bool Predicate(QueryParameter item) { return item.Name.Equals(NameToMatch); }
        }
	}
}
