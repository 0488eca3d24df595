using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Framework.Common.ManagedExtensibilityFramework
{
	public static class ExtensionMethods
	{
		/// <summary>
		/// A null dictionary gives false rather than throwing. The stored value is compared with
		/// its own Equals, so it must not be null.
		/// </summary>
		public static bool ContainsKeyWithValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
		{
			if (dictionary == null)
				return false;
			return dictionary.ContainsKey(key) && dictionary[key].Equals(value);
		}

		/// <summary>
		/// This is not the negation of ContainsKeyWithValue. A missing key or a null dictionary
		/// gives false from both.
		/// </summary>
		public static bool ContainsKeyWithoutValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
		{
			if (dictionary == null)
				return false;
			return dictionary.ContainsKey(key) && !dictionary[key].Equals(value);
		}

		/// <summary>
		/// This reads the "Name" metadata key, as used in the predicate example below, e =&gt;
		/// e.HasName("Name").
		/// </summary>
		public static bool HasName<TValue>(this IDictionary<string, TValue> dictionary, string value)
		{
			if (dictionary == null)
				return false;
			return dictionary.ContainsKey("Name") && dictionary["Name"].Equals(value);
		}

		public static bool HasDifferentName<TValue>(this IDictionary<string, TValue> dictionary, string value)
		{
			if (dictionary == null)
				return false;
			return dictionary.ContainsKey("Name") && !dictionary["Name"].Equals(value);
		}

		/// <summary>
		/// Returns all exported values from a composition container based on a metadata predicate
		/// </summary>
		/// <typeparam name="T">The exported type</typeparam>
		/// <param name="container">A container that has catalogs with exports in it</param>
		/// <param name="predicate">A metadata predicate that only returns exports that match, use something like
		/// e => e.HasName("Name") to find imports with Name metadata equal to "Name"</param>
		/// <returns>Zero or more exported values</returns>
		[SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
		public static IEnumerable<T> GetExportedValues<T>(this CompositionContainer container, Func<IDictionary<string, object>, bool> predicate)
		{
			var exports = new List<T>();
			if (container == null)
			{
				throw new ArgumentNullException("container");
			}
			if (predicate == null)
			{
				throw new ArgumentNullException("predicate");
			}
			// Exports match only when their contract name equals T's full name, so exports under a
			// custom contract name are not found. Each match is fetched with an import that
			// accepts just that export definition. Its value is cast to T, which throws if the
			// value is not a T.
			foreach (ComposablePartDefinition definition in container.Catalog.Parts)
			{
				foreach (ExportDefinition currentExport in definition.ExportDefinitions)
				{
					if (currentExport.ContractName == typeof(T).FullName)
					{
						if (predicate(currentExport.Metadata))
						{
							exports.AddRange(container.GetExports(new ImportDefinition(ed => ed == currentExport, currentExport.ContractName, ImportCardinality.ZeroOrMore, false, false)).Select(export => (T)export.Value));
						}
					}
				}
			}

			return exports;
		}
	}
}
