using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Framework.Common.DataAccess
{
	/// <summary>
	/// Represents an error when creating a command.
	/// </summary>
	[Serializable]
	public class QueryExecutionException : Exception
	{
		/// <summary>
		/// Gets or sets the query that caused an exception.
		/// </summary>
		/// <value>The query.</value>
		public Query TargetQuery
		{
			// The setter is public so throw sites can attach the failing query with an object
			// initializer after construction.
			get;
			set;
		}

		/// <summary>
		/// The query key
		/// </summary>
		private const string QUERY_KEY = "TargetQuery";

		/// <summary>
		/// Initializes a new instance of the <see cref="QueryExecutionException"/> class.
		/// </summary>
		public QueryExecutionException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="QueryExecutionException"/> class.
		/// </summary>
		/// <param name="message">The message describing the exception.</param>
		public QueryExecutionException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="QueryExecutionException"/> class.
		/// </summary>
		/// <param name="message">The message describing the exception.</param>
		/// <param name="innerException">The inner exception that caused the error.</param>
		public QueryExecutionException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="QueryExecutionException"/> class.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The context.</param>
		protected QueryExecutionException(
			SerializationInfo info,
			StreamingContext context)
			: base(info, context)
		{
			// This must read the same key that GetObjectData writes. Changing QUERY_KEY stops
			// existing serialized data from restoring TargetQuery.
			TargetQuery = (Query)info.GetValue(QUERY_KEY, typeof(Query));
		}

		/// <summary>
		/// When overridden in a derived class, sets the <see cref="T:System.Runtime.Serialization.SerializationInfo"/> with information about the exception.
		/// </summary>
		/// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
		/// <exception cref="ArgumentNullException">The <paramref name="info"/> parameter is <c>null</c>.</exception>
		[SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The check comes first because AddValue on a null info would throw
			// NullReferenceException rather than ArgumentNullException.
			if (info == null)
			{
				throw new ArgumentNullException("info");
			}

			// TargetQuery may be null here, for example after a storage mismatch in
			// CreateConnection(string). The base call below must still run so the message and
			// inner exception are kept.
			info.AddValue(QUERY_KEY, TargetQuery);

			// Call the base class' method as well
			base.GetObjectData(info, context);
		}
	}
}
