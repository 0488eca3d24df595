namespace DraveDex.Cloud.Core.Transport
{
	using System;
	using System.Collections.Generic;
	using DraveDex.Cloud.Core.Models;

	/// <summary>
	/// Provides a mechanism for splitting a <see cref="CloudAgentMessage" /> into multiple messages.
	/// </summary>
	public static class MessageSplitter
	{
		/// <summary>
		/// Built on first use and keyed by each splitter's ContentType.
		/// </summary>
		private static Dictionary<string, IMessageSplitter> _splitters;

		/// <summary>
		/// Splits the specified message into multiple messages.
		/// </summary>
		/// <param name="input">The <see cref="CloudAgentMessage" /> to split. This cannot be <c>null</c>.</param>
		/// <returns>A collection of <see cref="CloudAgentMessage" /> objects based on the provided message.</returns>
		public static IEnumerable<CloudAgentMessage> Split(CloudAgentMessage input)
		{
			if (input == null)
			{
				throw new ArgumentNullException("input");
			}

			Initialize();

			// A null ContentType makes the dictionary lookup throw ArgumentNullException.
			if (_splitters.TryGetValue(input.ContentType, out IMessageSplitter splitter))
			{
				return splitter.Split(input);
			}

			// An unknown content type passes through unchanged as a single-message sequence.
			return new[] { input };
		}

		/// <summary>
		/// Determines whether the message can be split into multiple messages.
		/// </summary>
		/// <param name="input">The <see cref="CloudAgentMessage" /> to evaluate.</param>
		/// <returns>
		///   <c>true</c> if the message can be split into multiple messages; otherwise, <c>false</c>.</returns>
		public static bool CanSplit(CloudAgentMessage input)
		{
			if (input == null)
			{
				return false;
			}

			Initialize();
			return _splitters.ContainsKey(input.ContentType);
		}

		private static void Initialize()
		{
			if (_splitters != null)
			{
				return;
			}

			_splitters = new Dictionary<string, IMessageSplitter>();
			Add(new EventMessagePayloadSplitter());
			Add(new BulkRmsMessageSplitter());
			Add(new DataMessagePayloadSplitter());
			Add(new WaveformMessagePayloadSplitter());
			// These entries make CanSplit return true for these types, while Split returns them
			// unchanged.
			Add(new NoOpSplitter("CommandResponse"));
			Add(new NoOpSplitter("Heartbeat"));
			Add(new NoOpSplitter("SourceSettings"));
		}

		private static void Add(IMessageSplitter splitter)
		{
			// The indexer overwrites, so a later splitter with the same ContentType replaces an
			// earlier one.
			_splitters[splitter.ContentType] = splitter;
		}
	}
}
