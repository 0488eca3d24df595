using System;
using System.Data;

namespace Framework.Common.DataAccess
{
	/// <summary>
	/// Represents a database connection that manages its own connection state.
	/// </summary>
	public sealed class AutomaticConnection : IDisposable
	{
		/// <summary>
		/// Gets the original state of <see cref="IDbConnection"/>.
		/// </summary>
		/// <value>The state of the original.</value>
		public ConnectionState OriginalState
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets a value indicating whether this instance is disposed
		/// and no longer needs cleaning up.
		/// </summary>
		/// <value><c>true</c> if this instance is disposed; otherwise, <c>false</c>.</value>
		public bool IsDisposed
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets a value indicating whether this instance is a managed connection.
		/// A managed connection is simply a connection that is created and maintained
		/// by the <see cref="AutomaticConnection"/> object.
		/// </summary>
		/// <value><c>true</c> if this instance is managed connection; otherwise, <c>false</c>.</value>
		public bool IsManagedConnection
		{
			get
			{
				// Only a connection that was Closed when wrapped counts as managed. Any other
				// state, such as Open or Broken, is left to the caller, so this class neither
				// opens nor closes it.
				return OriginalState == ConnectionState.Closed;
			}
		}

		/// <summary>
		/// Gets the connection.
		/// </summary>
		private IDbConnection Connection
		{
			get;
			set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AutomaticConnection"/> class.
		/// </summary>
		/// <param name="connection">The connection.</param>
		/// <exception cref="ArgumentNullException">The <paramref name="connection" /> to manage is <c>null</c>.</exception>
		public AutomaticConnection(IDbConnection connection)
		{
			if (connection == null)
			{
				throw new ArgumentNullException("connection");
			}

			// Connection must be assigned before PrepareConnection runs, because that method reads
			// its State and may open it.
			Connection = connection;

			// Prepare the database connection
			PrepareConnection();
		}

		/// <summary>
		/// Prepares the database connection.
		/// </summary>
		private void PrepareConnection()
		{
			// Get the connection state before we open it
			OriginalState = Connection.State;

			// Check if this is a managed connection
			if (this.IsManagedConnection)
			{
				// Open the connection
				Connection.Open();
			}
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			// This guard makes repeated Dispose calls a no-op, so the connection is closed at most
			// once.
			if (!IsDisposed)
			{
				// Cleanup the connection
				if (IsManagedConnection)
				{
					// This closes only what this instance opened. A connection passed in already
					// open stays open for its owner.
					Connection.Close();
				}

				// Mark this instance as disposed
				IsDisposed = true;
			}
		}
	}
}
