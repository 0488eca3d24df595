/*
 * Exports a class or property under the given contract type and attaches a Name value as MEF
 * metadata, so imports can be filtered by name. Empty or whitespace names are rejected.
 */
using System;
using System.ComponentModel.Composition;
using Framework.Interfaces.Metadata;

namespace Framework.Common.ManagedExtensibilityFramework
{
	/// <summary>
	/// Allows for indexing by name when using MEF.
	/// </summary>
	[MetadataAttribute]
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
	public sealed class NamedExportAttribute : ExportAttribute, INameMetadata
	{
		public NamedExportAttribute(Type contractType, string name) : base(contractType)
		{
			if (string.IsNullOrWhiteSpace(name))
			{
				throw new ArgumentNullException("name");
			}

			Name = name;
		}

		public string Name { get; private set; }
	}
}
