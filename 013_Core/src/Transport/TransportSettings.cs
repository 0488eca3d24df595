/*
 * Stamps data message sequence sets with the current UTC time.
 */
namespace DraveDex.Cloud.Core.Transport
{
	using System;

	public static class TransportSettings
	{
		public static string GenerateDataMessageSequenceSet()
		{
			// Gives fourteen digits, so calls within the same second return equal strings.
			return DateTime.UtcNow.ToString("yyyyMMddHHmmss");
		}
	}
}
