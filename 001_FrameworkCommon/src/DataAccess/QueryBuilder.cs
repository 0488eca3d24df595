using System;

namespace Framework.Common.DataAccess
{
	/// <summary>
	/// Represents a query builder.
	/// </summary>
	public class QueryBuilder
	{
		/// <summary>
		/// Gets the storage identifier.
		/// </summary>
		/// <value>The storage identifier.</value>
		public string StorageIdentifier
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="QueryBuilder"/> class.
		/// </summary>
		/// <param name="storageIdentifier">The storage identifier.</param>
		/// <exception cref="ArgumentException">The <paramref name="storageIdentifier"/> is <c>null</c> or empty.</exception>
		public QueryBuilder(string storageIdentifier)
		{
			// Empty is rejected as well as null, so every query from this builder carries a
			// non-empty identifier for DatabaseQueryClientFactory to compare against.
			if (string.IsNullOrEmpty(storageIdentifier))
			{
				throw new ArgumentException(FrameworkCommonResources.ArgumentMustHaveValue, "storageIdentifier");
			}

			// The identifier is fixed for the builder's lifetime, so every query it builds targets
			// the same storage.
			this.StorageIdentifier = storageIdentifier;
		}

		/// <summary>
		/// Constructs a query instance.
		/// </summary>
		/// <param name="commandText">The command text to use for the query.</param>
		/// <param name="parameters">The parameters to associate with the query.</param>
		/// <returns>The constructed query.</returns>
		/// <exception cref="ArgumentException">The <paramref name="commandText"/> is <c>null</c> or empty.</exception>
		public Query NewQuery(string commandText, params QueryParameter[] parameters)
		{
			// Check for missing command text
			if (string.IsNullOrEmpty(commandText))
			{
				// Only null and empty are rejected here. Whitespace-only command text still
				// passes.
				throw new ArgumentException(FrameworkCommonResources.ArgumentMustHaveValue, "commandText");
			}

			// Return the constructed instance
			Query query = new Query()
			{
				CommandText = commandText,
				StorageIdentifier = this.StorageIdentifier
			};

			// Parameters are optional
			query.Parameters.AddRange(parameters);

			// Return the new instance
			return query;
		}
	}
}
