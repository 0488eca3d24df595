using System;
using System.Diagnostics.CodeAnalysis;
using System.Data;

namespace Framework.Common.DataAccess
{
	/// <summary>
	/// Defines several extension methods used for data access.
	/// </summary>
	public static class DataAccessExtensionMethods
	{
		/// <summary>
		/// Defines the name of the parameter to use for the user-defined table type name
		/// when used in parameters into stored procedures.
		/// </summary>
		public const string TableParameterTypeName = "TABLE_PARAMETER_TYPE_NAME";

		/// <summary>
		/// Provides the user-defined table type name to use when constructing
		/// a table-type parameter.
		/// </summary>
		/// <param name="table">The table.</param>
		/// <param name="typeName">Name of the type.</param>
		/// <exception cref="ArgumentNullException">
		/// The <paramref name="table"/> is <c>null</c>.
		/// <para>-or-</para>
		/// <para>The <paramref name="typeName"/> is <c>null</c> or empty.</para>
		/// </exception>
		/// <remarks>
		/// This method is a white-box mechanism to allow this information to be passed into
		/// the data layer in a bit of an unstructured way. It works, but is something of
		/// a code smell in the structure of the code. It is best to keep its use to a minimum.
		/// </remarks>
		public static void SetParameterTypeName(this DataTable table, string typeName)
		{
			// Both checks run before the write, so a stored type name is never null, empty or
			// whitespace.
			if (table == null)
			{
				throw new ArgumentNullException("table");
			}

			if (string.IsNullOrWhiteSpace(typeName))
			{
				throw new ArgumentNullException("typeName");
			}

			// This overwrites any earlier name. TryGetParameterTypeName reads the same key, so
			// renaming the constant breaks the link between the two methods.
			table.ExtendedProperties[TableParameterTypeName] = typeName;
		}

		/// <summary>
		/// Tries to get the parameter type name directive from the extended properties
		/// of the table.
		/// </summary>
		/// <param name="table">The table.</param>
		/// <param name="typeName">Name of the type.</param>
		/// <returns><c>true</c> if type name was provided; otherwise, <c>false</c>.</returns>
		/// <exception cref="ArgumentNullException">The <paramref name="table"/> is <c>null</c>.</exception>
		/// <remarks>
		/// This method is a white-box mechanism to allow this information to be passed into
		/// the data layer in a bit of an unstructured way. It works, but is something of
		/// a code smell in the structure of the code. It is best to keep its use to a minimum.
		/// </remarks>
		public static bool TryGetParameterTypeName(this DataTable table, out string typeName)
		{
			// A missing key, a non-string value and a blank string all give false. In each case
			// typeName is null or that blank value.
			if (table == null)
			{
				throw new ArgumentNullException("table");
			}

			// The extended properties are based on key value pairs, therefore
			// we need to cast the response to a string value.
			typeName = table.ExtendedProperties[TableParameterTypeName] as string;

			// Return true if we successfully extracted a type name
			return (!string.IsNullOrWhiteSpace(typeName));
		}

		/// <summary>
		/// Gets a field value of the specified type if the value stored in the record is not <c>null</c>;
		/// otherwise, returns the specified default value if it is <c>null</c>.
		/// </summary>
		/// <typeparam name="T">The type of the data to retrieve.</typeparam>
		/// <param name="record">The record.</param>
		/// <param name="index">The index.</param>
		/// <param name="valueIfNull">The value if null.</param>
		/// <returns>The result.</returns>
		public static T GetNullableFieldValue<T>(this IDataRecord record, int index, T valueIfNull)
		{
			// On DBNull, valueIfNull is returned unchanged. For a Nullable<T> such as int?, the
			// conversion targets int, because Convert.ChangeType cannot target a Nullable type.
			// For example, a stored decimal 5.0 read as int? becomes int 5, which is then cast to
			// int?. A value that cannot convert throws InvalidCastException or FormatException.
			if (record == null)
			{
				throw new ArgumentNullException("record");
			}

			// Start with the default return value
			T fieldValue = valueIfNull;

			// Check if the value in the record is not null
			if (!record.IsDBNull(index))
			{
				// Extract the value from the record
				fieldValue = (T)Convert.ChangeType(record[index], Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
			}

			// Return the result
			return fieldValue;
		}
	}
}
