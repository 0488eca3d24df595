namespace DraveDex.Cloud.Core.Transport
{
	using System;
	using System.Collections.Generic;
	using DraveDex.Cloud.Core.Models;

	/// <summary>
	/// Provides a splitter that doesn't actually do anything.
	/// </summary>
	public class NoOpSplitter : IMessageSplitter
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="NoOpSplitter"/> class.
		/// </summary>
		/// <param name="contentType">Type of the content.</param>
		public NoOpSplitter(string contentType)
		{
			// The content type is required because MessageSplitter uses it as the dictionary key.
			if (string.IsNullOrWhiteSpace(contentType))
			{
				throw new ArgumentNullException("contentType");
			}

			ContentType = contentType;
		}

		/// <summary>
		/// Gets or sets the number of items per split message. This value is ignored by some splitters that cannot support
		/// the requested number of items.
		/// </summary>
		public int ItemLimit { get; set; }

		/// <summary>
		/// Gets the content type this splitter supports.
		/// </summary>
		public string ContentType { get; }

		/// <summary>
		/// Splits the specified input into multiple smaller messages.
		/// </summary>
		/// <param name="input">The <see cref="CloudAgentMessage"/> to be split.</param>
		/// <returns>A collection of messages split from the <c>input</c> message.</returns>
		public IEnumerable<CloudAgentMessage> Split(CloudAgentMessage input)
		{
			if (input == null)
			{
				throw new ArgumentNullException("input");
			}

			// Returns the same instance, not a copy, so changes to the result affect the input.
			return new CloudAgentMessage[] { input };
		}
	}
}
