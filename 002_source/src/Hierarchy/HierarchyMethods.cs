/*
 * Helper methods for hierarchy templates and context strings. GetReverseReference looks up a node
 * type in a template and returns that type's single reverse reference, or null if it has none.
 * EncodeContext turns text into UTF-8, compresses it with gzip and returns Base64. DecodeContext
 * undoes those steps in reverse order, so each method's output is valid input for the other.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

using Framework.Interfaces.NodeStore;

namespace Framework.Interfaces.Hierarchy
{
	public static class HierarchyMethods
	{
		#region Public Methods

		public static NodeReferenceDefinition GetReverseReference(this HierarchyTemplate template, string nodeTypeIdentifier)
		{
			if(template == null)
			{
				throw new ArgumentNullException("template");
			}

			// This label records which lookup is running, so the shared catch can name what was
			// missing or duplicated.
			string errorDataName = "node type";
			try
			{
				// Single throws InvalidOperationException when no node type, or more than one,
				// matches the identifier.
				NodeTypeDefinition nodeTypeDefinition = template.NodeTypes
																.Where(t => NodeSchema.IsSameIdentifier(t.Identifier, nodeTypeIdentifier))
																.Single();
				// The label is switched here because SingleOrDefault below also throws when two or
				// more references are marked reverse.
				errorDataName = "reverse reference";
				NodeReferenceDefinition referenceDefinition = nodeTypeDefinition.References
																				.Where(r => r.IsReverse)
																				.SingleOrDefault();
				// The result is null when the node type has no reverse reference; only duplicates
				// lead to the exception.
				return referenceDefinition;
			}
			catch(InvalidOperationException)
			{
				throw new ArgumentException(string.Format("Invalid template. Expected exactly one {0}: <{1}>.",
				                                          errorDataName,
				                                          nodeTypeIdentifier));
			}
		}

		[SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
		public static string EncodeContext(string rawContext)
		{
			byte[] data = Encoding.UTF8.GetBytes(rawContext);
			byte[] compressed;

			using(MemoryStream stream = new MemoryStream())
			{
				using(GZipStream gzip = new GZipStream(stream, CompressionMode.Compress))
				{
					gzip.Write(data, 0, data.Length);
				}

				// ToArray is read only after the gzip stream has been disposed. Disposing writes
				// the final compressed block and the gzip trailer, so reading inside the inner
				// using would return truncated data.
				compressed = stream.ToArray();
			}
			return Convert.ToBase64String(compressed);
		}

		[SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
		public static string DecodeContext(string encoded)
		{
			// Text that is not valid Base64 throws FormatException here. Bytes that are not gzip
			// data fail later, while the stream is being read.
			byte[] encodedBytes = Convert.FromBase64String(encoded);
			string decodedString;
			using(MemoryStream stream = new MemoryStream(encodedBytes))
			{
				using(GZipStream gzip = new GZipStream(stream, CompressionMode.Decompress))
				{
					using(MemoryStream decompressedStream = new MemoryStream())
					{
						gzip.CopyTo(decompressedStream);
						decodedString = Encoding.UTF8.GetString(decompressedStream.ToArray());
					}
				}
			}
			return decodedString;
		}

		#endregion
	}
}
