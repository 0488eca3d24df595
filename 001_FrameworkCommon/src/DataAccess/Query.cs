namespace Framework.Common.DataAccess
{
	/// <summary>
	/// Represents a data query.
	/// </summary>
	public class Query
	{
		/// <summary>
		/// Gets or sets the storage identifier.
		/// </summary>
		/// <value>The storage identifier.</value>
		public string StorageIdentifier
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the command text.
		/// </summary>
		/// <value>The command text.</value>
		public string CommandText
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is a text query.
		/// </summary>
		/// <value><c>true</c> if this instance is a text query; otherwise, <c>false</c>.</value>
		public bool IsTextQuery
		{
			// This defaults to false, and QueryBuilder.NewQuery leaves it unset.
			get;
			set;
		}

		/// <summary>
		/// Gets the parameters.
		/// </summary>
		/// <value>The parameters.</value>
		public QueryParameterCollection Parameters
		{
			// The setter is private and the constructor always creates the collection, so
			// Parameters is never null on a new Query. Callers add to it rather than replace it.
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Query"/> class.
		/// </summary>
		public Query()
		{
			// Create a parameters collection for the query
			this.Parameters = new QueryParameterCollection();
		}
	}
}
