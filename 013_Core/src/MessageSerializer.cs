using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Text;
using Newtonsoft.Json;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Core
{
    /// <summary>
    /// Provides a central point to prepare message data for transfer between components.
    /// </summary>
    public static class MessageSerializer
    {
        /// <summary>
        /// Threshold used to determine whether a message should be compressed for transmission and storage.
        /// </summary>
        /// <remarks>
        /// Any serialized message that is greater than 2048 (2kb) should be compressed.
        /// </remarks>
        public const int CompressionThresholdBytes = 2048;

        /// <summary>
        /// Serializes the specified <paramref name="message"/> instance into a string
        /// and compresses it if necessary.
        /// </summary>
        /// <param name="message">
        /// Object of any type that can be JSON serialized (e.g. cannot include circular references).
        /// </param>
        /// <returns>
        /// A JSON string representation of the <paramref name="message"/> if it does not exceed the
        /// <see cref="CompressionThresholdBytes"/>, otherwise a Base64 string representation.
        /// </returns>
        public static string Serialize(object message)
        {
            return Serialize(message, true);
        }

        /// <summary>
        /// Serializes the specified <paramref name="message"/> instance into a string using an optional shrinking
        /// based on the provided <paramref name="shrink"/> value.
        /// </summary>
        /// <param name="message">
        /// Object of any type that can be JSON serialized (e.g. cannot include circular references).
        /// </param>
        /// <param name="shrink">
        /// Flag indicating whether the resulting string should be encoded and zipped if the serialized string is
        /// greater than the <see cref="CompressionThresholdBytes"/>; defaults to <c>true</c>.
        /// </param>
        /// <returns>
        /// A JSON string representation of the <paramref name="message"/> if it does not exceed the
        /// <see cref="CompressionThresholdBytes"/>, otherwise a Base64 string representation if shrink
        /// was <c>true</c>.
        /// </returns>
        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        public static string Serialize(object message, bool shrink)
        {
            // A null message gives null, not the JSON text "null".
            if (message == null) return null;

            // Formatting.None keeps the text compact, and its length is what the threshold below
            // measures.
            var payload = JsonConvert.SerializeObject(message, Formatting.None);

            // these content types are never compressed
            if (message is CloudAgentMessage cam)
            {
                // This check runs before the size test, so a large message of these types is still
                // returned as JSON even when shrink is true.
                if (cam.IsContentType("TimeSeries") ||
                    cam.IsContentType("Waveform") ||
                    cam.IsContentType("Event") ||
                    cam.IsContentType("BurstRms") ||
                    cam.IsContentType("SourceSettings") ||
                    cam.IsContentType("Heartbeat") ||
                    cam.IsContentType("CommandResponse"))
                {
                    return payload;
                }
            }

            // Length counts UTF-16 characters: a 2047-character payload stays plain, while one of
            // 2048 or more is gzipped and Base64 encoded.
            if (shrink == false || payload.Length < CompressionThresholdBytes) return payload;

            byte[] serialized;

            using (var compression = new MemoryStream())
            {
                // The gzip stream must be disposed before ToArray so its final block and trailer
                // reach the buffer; disposing it also closes compression, whose ToArray still
                // works once closed.
                using (var gzip = new GZipStream(compression, CompressionMode.Compress))
                {
                    using (var plain = new MemoryStream(Encoding.UTF8.GetBytes(payload)))
                    {
                        plain.CopyTo(gzip);
                    }
                }
                serialized = compression.ToArray();
            }

            // The Base64 text begins with the prefix IsCompressed checks, so Deserialize
            // recognises it.
            return Convert.ToBase64String(serialized);
        }

        /// <summary>
        /// Deserializes the specified payload into an instance of the specified type <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">
        /// Type of object to return.
        /// </typeparam>
        /// <param name="payload">
        /// Serialized JSON data that optionally may be compressed and encoded into base-64 string data.
        /// </param>
        /// <returns>
        /// An instance of the specified type <typeparamref name="T"/> matching the type used to serialize the object;
        /// otherwise <c>null</c> if <paramref name="payload"/> is <c>null</c>.
        /// </returns>
        /// <exception cref="FormatException">
        /// The specified <paramref name="payload"/> is not a valid serialized message as the input is null or is not
        /// a valid JSON object or base 64 string.
        /// </exception>
        public static T Deserialize<T>(string payload)
        {
            // A null payload yields default(T): null for reference types, the zero value for value
            // types.
            if (payload == null) return default(T);

            try
            {
                // Only Base64 and JSON errors are rewrapped; others, such as InvalidDataException
                // from corrupt gzip data, propagate unchanged.
                payload = ExtractJsonText(payload);

                return JsonConvert.DeserializeObject<T>(payload);
            }
            catch(FormatException fex)
            {
                throw new FormatException("The input is not a valid serialized message as it is not a valid JSON object or base 64 string.", fex);
            }
            catch(JsonException jex)
            {
                throw new FormatException("The input is not a valid serialized message as it is not a valid JSON object or base 64 string.", jex);
            }
        }

        /// <summary>
        /// Extracts the plain, meaningful JSON text from the specified <paramref name="payload"/> by checking
        /// if it is compressed and extracts the data.
        /// </summary>
        /// <param name="payload">
        /// Encoded string payload that could be compressed and contain JSON.
        /// </param>
        /// <returns>
        /// Text of the payload with any compression removed.
        /// </returns>
        /// <exception cref="FormatException">
        /// The <paramref name="payload"/> indicates it is compressed data but it is not valid base-64 string.
        /// </exception>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed")]
        public static string ExtractJsonText(string payload)
        {
            // A null payload counts as not compressed and comes back as null.
            if (payload.IsCompressed())
            {
                var payloadBytes = Convert.FromBase64String(payload);
                MemoryStream compression = null;

                try
                {
                    compression = new MemoryStream(payloadBytes);
                    using (var gzip = new GZipStream(compression, CompressionMode.Decompress))
                    {
                        // Once the GZipStream owns the buffer it disposes it, so the finally
                        // disposes the buffer only if the GZipStream constructor failed.
                        compression = null;
                        using (var original = new MemoryStream())
                        {
                            gzip.CopyTo(original);
                            // UTF-8 matches the encoding used when compressing in Serialize.
                            payload = Encoding.UTF8.GetString(original.ToArray());
                        }
                    }
                }
                finally
                {
                    compression?.Dispose();
                }
            }

            return payload;
        }

        /// <summary>
        /// Evaluates whether the specified <paramref name="payload"/> is compressed.
        /// </summary>
        /// <param name="payload">
        /// Candidate payload to analyze (does not have to be non-<c>null</c> and legal).
        /// </param>
        /// <returns>
        /// <c>true</c> if <paramref name="payload"/> is compressed and base-64 encoded; otherwise <c>false</c>
        /// if <paramref name="payload"/> is plain JSON data.
        /// </returns>
        public static bool IsCompressed(this string payload)
        {
            // compressed payloads are base-64 encoded gzip data, which always begins with the gzip header
            return payload?.StartsWith("H4sI", StringComparison.Ordinal) == true;
        }
    }
}
