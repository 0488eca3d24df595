/*
 * Builds and reads the SOAP 1.1 WCF messages that carry provider requests and results. A request
 * message serializes the parameter array as its body with action "*". It carries the provider
 * Guid, a use-cache flag and an optional client id as headers in the empty namespace, and the Get
 * methods read those headers back, falling back to defaults when one is absent. A result message
 * wraps already-serialized text in a ProviderMessageBody with action "GetResults", and
 * TryGetSerializedResultData extracts it again. MessageToXml and MessageXmlToMessage convert a
 * whole message to a string and back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel.Channels;
using System.Text;
using System.Xml;

namespace Framework.Common.ProviderEngine
{
	public static class ProviderMessage
	{
		public const string ProviderIdHeader = "Provider";
		public const string UseCacheHeader = "UseCache";
		public const string RequestMessageAction = "*";
		public const string ResponseMessageAction = "GetResults";
		public const string ClientIdHeader = "Client";

		/// <summary>
		/// Passing a null client id means no Client header is added.
		/// </summary>
		public static Message CreateRequestMessage(Guid providerId, object[] providerParameters, IEnumerable<Type> typeHints, bool useCache)
		{
			return CreateRequestMessage(null, providerId, providerParameters, typeHints, useCache);
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
		public static Message CreateRequestMessage(string clientId, Guid providerId, object[] providerParameters, IEnumerable<Type> typeHints, bool useCache)
		{
			// The body is the object[] itself; typeHints become the serializer's known types,
			// which the concrete parameter types need.
			var requestMessage = CreateRequestMessage(providerParameters, typeHints);
			MessageHeader providerIdHeader = MessageHeader.CreateHeader(ProviderIdHeader, string.Empty, providerId);
			MessageHeader useCacheHeader = MessageHeader.CreateHeader(UseCacheHeader, string.Empty, useCache);
			requestMessage.Headers.Add(providerIdHeader);
			requestMessage.Headers.Add(useCacheHeader);
			// A null or whitespace client id is simply omitted, so GetClientIdValue later returns
			// null for it.
			if (!string.IsNullOrWhiteSpace(clientId))
			{
				MessageHeader clientIdHeader = MessageHeader.CreateHeader(ClientIdHeader, string.Empty, clientId);
				requestMessage.Headers.Add(clientIdHeader);
			}
			return requestMessage;
		}

		public static Guid GetProviderId(Message requestMessage)
		{
			if (requestMessage == null)
			{
				throw new ArgumentNullException("requestMessage");
			}

			var providerId = Guid.Empty;
			// FindHeader returns -1 when no header has that name in the empty namespace; the
			// result is then Guid.Empty.
			if (requestMessage.Headers.FindHeader(ProviderIdHeader, string.Empty) != -1)
			{
				providerId = requestMessage.Headers.GetHeader<Guid>(ProviderIdHeader, string.Empty);
			}

			return providerId;
		}

		public static bool GetUseCacheValue(Message requestMessage, bool defaultValue)
		{
			if (requestMessage == null)
			{
				throw new ArgumentNullException("requestMessage");
			}

			// The caller's default is returned only when the header is missing; a present header
			// always wins.
			var value = defaultValue;
			if (requestMessage.Headers.FindHeader(UseCacheHeader, string.Empty) != -1)
			{
				value = requestMessage.Headers.GetHeader<bool>(UseCacheHeader, string.Empty);
			}
			return value;
		}

		public static string GetClientIdValue(Message requestMessage)
		{
			if (requestMessage == null)
			{
				throw new ArgumentNullException("requestMessage");
			}

			string clientId = null;
			if (requestMessage.Headers.FindHeader(ClientIdHeader, string.Empty) != -1)
			{
				clientId = requestMessage.Headers.GetHeader<string>(ClientIdHeader, string.Empty);
			}

			return clientId;
		}

		public static string GetRequestParameters(Message requestMessage)
		{
			if (requestMessage == null)
			{
				throw new ArgumentNullException("requestMessage");
			}

			// Only the body contents, not the envelope, are written as text XML. Writing the body
			// consumes the message, so it cannot be read again afterwards.
			using (MemoryStream stream = new MemoryStream())
			{
				XmlDictionaryWriter writer = XmlDictionaryWriter.CreateTextWriter(stream);

				requestMessage.WriteBodyContents(writer);
				writer.Flush();
				stream.Position = 0L;
				string result = new StreamReader(stream).ReadToEnd();
				return result;
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "1#")]
		public static Message CreateResultMessage(string serializedResultData)
		{
			// The result text is one string field, so string is the only known type needed.
			return CreateMessage(new ProviderMessageBody { ContentType = "text/xml", SerializedData = serializedResultData }, ResponseMessageAction, new[] { typeof(string) });
		}

		public static bool TryGetSerializedResultData(Message message, out string serializedResultData)
		{
			serializedResultData = null;
			// Null, empty and fault messages return false instead of throwing; the out value is
			// null whenever the result is false.
			if (message == null || message.IsEmpty)
			{
				return false;
			}

			if (message.IsFault)
			{
				return false;
			}
			try
			{
				var body = message.GetBody<ProviderMessageBody>();
				// A body whose SerializedData is null also counts as no result.
				if (body?.SerializedData == null)
					return false;
				serializedResultData = body.SerializedData;
				return true;
			}
			catch (InvalidCastException)
			{
				return false;
			}
		}

		public static string MessageToXml(Message message)
		{
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}
			StringBuilder builder = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(builder))
			{
				// The whole envelope, headers included, is written. The message is then closed, so
				// the caller must not use it after this call.
				message.WriteMessage(writer);
				writer.Flush();
				message.Close();
			}

			return builder.ToString();
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "String reader must be open for Message to be recreated properly.")]
		public static Message MessageXmlToMessage(string messageXml)
		{
			StringReader stringReader = new StringReader(messageXml);
			XmlReaderSettings xmlReaderSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore };
			// DTDs are ignored, the header size limit is int.MaxValue, and the version is Soap11
			// to match how these messages are created.
			return Message.CreateMessage(XmlReader.Create(stringReader, xmlReaderSettings), int.MaxValue, System.ServiceModel.Channels.MessageVersion.Soap11);
		}

		private static Message CreateRequestMessage<TBody>(TBody body, IEnumerable<Type> typeHints)
		{
			return CreateMessage(body, RequestMessageAction, typeHints);
		}

		private static Message CreateMessage<TBody>(TBody body, string action, IEnumerable<Type> typeHints)
		{
			Message message = null;
			try
			{
				// typeHints are passed as known types so that runtime types inside the body can be
				// serialized.
				DataContractSerializer serializer = new DataContractSerializer(typeof(TBody), typeHints);
				message = Message.CreateMessage(System.ServiceModel.Channels.MessageVersion.Soap11, action, body, serializer);
			}
			catch (Exception)
			{
				//At this point, something went awry while trying to create the message. Don't return something that's unclosed
				//because it is a bit leak that's hard to find. When closed, any underlying resource is disposed of. 
				//Allow the exception to be propagated because it is actionable for the client - they'll need to know that their request message is bad
				//by virtue of the fact that they provided a bad input that we can't serialize. 
				if (message != null)
				{
					message.Close();
				}
				throw;
			}
			return message;
		}
	}
}
