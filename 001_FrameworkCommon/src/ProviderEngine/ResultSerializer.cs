using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text;
using System.Xml;

namespace Framework.Common.ProviderEngine
{
	public static class ResultSerializer
	{
		public static string Serialize(object resultData, IEnumerable<Type> typeHints)
		{
			// A null result gives the same empty string as a failed serialization, so callers
			// cannot tell the two apart.
			if (resultData == null)
				return string.Empty;
			string serializedData = null;
			using (MemoryStream stream = new MemoryStream())
			{
				// CheckCharacters is off, so characters that are invalid in XML are written
				// without an error.
				XmlWriterSettings settings = new XmlWriterSettings() { Encoding = Encoding.UTF8, CheckCharacters = false, Indent = false };
				XmlWriter writer = XmlWriter.Create(stream, settings);
				StreamReader reader = new StreamReader(stream);
				DataContractSerializer contractSerializer = new DataContractSerializer(resultData.GetType(), typeHints);
				// Only the three serialization failures below become an empty string. Any other
				// exception propagates.
				try
				{
					contractSerializer.WriteObject(writer, resultData);
					writer.Flush();
					stream.Position = 0L;
					serializedData = reader.ReadToEnd();
				}
				catch (InvalidDataContractException) //If we have trouble serializing the message, don't let it blow up the provider. 
				{
					//The idea is to simply let this call gracefully fail. The caller has an option of retrying this until it succeeds 
					//but as long as this is a well known error we'll likely still save the back-and-forth. 
					serializedData = string.Empty;
				}
				catch (SerializationException)
				{
					serializedData = string.Empty;
				}
				catch (QuotaExceededException)
				{
					serializedData = string.Empty;
				}
			}
			return serializedData;
		}

		public static TResult Deserialize<TResult>(string serializedResultData, IEnumerable<Type> typeHints)
		{
			try
			{
				TResult result;
				using (MemoryStream stream = new MemoryStream())
				{
					StreamWriter writer = new StreamWriter(stream);
					writer.WriteLine(serializedResultData);
					writer.Flush();
					stream.Position = 0;
					// The same typeHints used in Serialize must be supplied here, or derived types
					// are not recognised.
					DataContractSerializer contractSerializer = new DataContractSerializer(typeof(TResult), typeHints);
					result = (TResult)contractSerializer.ReadObject(stream);
				}
				return result;
			}
			catch (XmlException e)
			{
				//When we get an XmlException from deserializing, it's very information poor. This is a way to get more detailed information in to the exception.
				//As it does not in any way represent Framework's call stacks (Message Pump), there's little benefit to adding it to the exception stack as the inner exception.
				//Further, since Xml exceptions accept innerExceptions, we want to ensure that any stack trace associated with this exception does not get discarded.
				string contentError;
				// The rethrown XmlException keeps the original as its inner exception and adds a
				// preview. Example: for a 250-character input, only the first 100 characters are
				// quoted.
				if (serializedResultData == null)
				{
					contentError = "The string to deserialize is null.";
				}
				else if (string.IsNullOrWhiteSpace(serializedResultData))
				{
					contentError = "The string to deserialize is empty or whitespace.";
				}
				else
				{
					contentError = string.Format("The first 100 characters of the string to deserialize are \"${0}\".", serializedResultData.Substring(0, Math.Min(100, serializedResultData.Length)));
				}
				throw new XmlException(contentError, e);
			}
		}
	}
}
