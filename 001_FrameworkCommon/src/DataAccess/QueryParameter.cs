/*
 * Provider-neutral description of one query parameter, later turned into a provider parameter by a
 * QueryClientFactory such as SqlQueryClientFactory. The typed Create overloads pick the DbType
 * from the C# type of the value, while CreateParameter, CreateOutput and CreateNullParameter cover
 * untyped, output and NULL values. The table-valued overload records its type name on the
 * DataTable itself rather than on the parameter.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;

namespace Framework.Common.DataAccess
{
	public class QueryParameter
    {
        /// <summary>
        /// The DbType of the parameter.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Db", Justification = "Want to match the DbType property name.")]
        public DbType DbType { get; set; }

        /// <summary>
        /// The parameter's direction.
        /// </summary>
        public ParameterDirection Direction { get; set; }

        /// <summary>
        /// The name of the parameter.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Used to update the table when the query returns.
        /// </summary>
        public string SourceColumn { get; set; }

        /// <summary>
        /// The value of the parameter.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// These defaults apply to every factory method that does not set them: DbType.Object and
        /// Input direction, so CreateParameter yields an untyped input parameter.
        /// </summary>
        public QueryParameter()
        {
            DbType = DbType.Object;
            Direction = ParameterDirection.Input;
        }

		public QueryParameter(string name) : this()
        {
			Name = name;
		}
		
        /// <summary>
        /// The DbType stays Object here, unlike in the typed Create overloads.
        /// </summary>
        public static QueryParameter CreateParameter(string name, object value)
        {
            return new QueryParameter { Name = name, Value = value };
        }

        /// <summary>
        /// Output parameters carry no value; after execution, QueryExecutor.GetValue reads the
        /// first one back from the command.
        /// </summary>
        public static QueryParameter CreateOutput(string name, DbType parameterType)
        {
            return new QueryParameter { Name = name, DbType = parameterType, Direction = ParameterDirection.Output };
        }

        public static QueryParameter Create(string name, int value)
        {
            return new QueryParameter { DbType = DbType.Int32, Name = name, Value = value };
        }

        public static QueryParameter Create(string name, string value)
        {
            return new QueryParameter { DbType = DbType.String, Name = name, Value = value };
        }

        public static QueryParameter Create(string name, bool value)
        {
            return new QueryParameter { DbType = DbType.Boolean, Name = name, Value = value };
        }

        public static QueryParameter Create(string name, long value)
        {
            return new QueryParameter { DbType = DbType.Int64, Name = name, Value = value };
        }

        public static QueryParameter Create(string name, double value)
        {
            return new QueryParameter { DbType = DbType.Double, Name = name, Value = value };
        }

        public static QueryParameter Create(string name, DateTime value)
        {
            return new QueryParameter { DbType = DbType.DateTime, Name = name, Value = value };
        }

        public static QueryParameter Create(string name, DateTimeOffset value)
        {
            return new QueryParameter { DbType = DbType.DateTimeOffset, Name = name, Value = value };
        }
		
        public static QueryParameter Create(string name, Guid value)
        {
            return new QueryParameter { DbType = DbType.Guid, Name = name, Value = value };
        }
		
		/// <summary>
		/// Stores DBNull.Value rather than null, so the parameter carries an explicit database NULL
		/// with the given DbType.
		/// </summary>
		public static QueryParameter CreateNullParameter(string name, DbType type)
        {
			return new QueryParameter { DbType = type, Name = name, Value = DBNull.Value };
		}

        /// <summary>
        /// Creates a query parameter representing a data table.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="tableTypeName">The name of the data table's type/schema.</param>
		/// <param name="value">The data table to use.</param>
		public static QueryParameter Create(string name, string tableTypeName, DataTable value)
        {
            // The type name is stored on the DataTable, and SqlQueryClientFactory reads it back to
            // mark the parameter as Structured; the DbType is left at Object.
            value.SetParameterTypeName(tableTypeName);
            return new QueryParameter { Name = name, Value = value };
        }
	}
}
