namespace DraveDex.Cloud.Core.Models
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Security.Cryptography;
    using System.Text;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Helper extensions for working with models.
    /// </summary>
    public static class ModelExtensions
    {
        /// <summary>
        /// The site agent private key for computing site information signatures.
        /// </summary>
        private static readonly byte[] SiteInformationHashKey = Encoding.UTF8.GetBytes("SiteInformation");

        /// <summary>
        /// Adds the range.
        /// </summary>
        /// <param name="payload">The payload.</param>
        /// <param name="readings">The readings.</param>
        /// <exception cref="ArgumentNullException">
        /// payload
        /// or
        /// readings.
        /// </exception>
        public static void AddRange(this TimeSeriesPayload payload, params TimeSeriesReading[] readings)
        {
            // Both null checks run before anything is added, so a null argument leaves the payload
            // unchanged.
            if (payload == null)
            {
                throw new ArgumentNullException(nameof(payload));
            }

            if (readings == null)
            {
                throw new ArgumentNullException(nameof(readings));
            }

            // Readings are appended in argument order. An empty array adds nothing and does not
            // throw.
            foreach (TimeSeriesReading reading in readings)
            {
                payload.Readings.Add(reading);
            }
        }

        /// <summary>
        /// Validates the specified message to ensure mandatory fields have been set.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <exception cref="ArgumentNullException">message</exception>
        /// <exception cref="ArgumentException">
        /// Field 'content type' must have a value.
        /// or
        /// Field 'generated at' must have a value.
        /// or
        /// Field 'payload' must have a value.
        /// or
        /// Field 'payload' must have at least one entry.
        /// </exception>
        public static void Validate(this CloudDataMessage message)
        {
            // Checks run in this order and the first failure throws, so a message with several
            // problems reports only the first one.
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            if (string.IsNullOrWhiteSpace(message.ContentType))
            {
                throw new ArgumentException("Field 'content type' must have a value.", nameof(message));
            }

            if (string.IsNullOrWhiteSpace(message.GeneratedAt))
            {
                throw new ArgumentException("Field 'generated at' must have a value.", nameof(message));
            }

            if (message.Payload == null)
            {
                throw new ArgumentException("Field 'payload' must have a value.", nameof(message));
            }

            // An empty payload list is rejected as well as a null one.
            if (message.Payload.Count == 0)
            {
                throw new ArgumentException("Field 'payload' must have at least one entry.", nameof(message));
            }

            // Each payload is validated in turn, and validation stops at the first invalid payload
            // or reading.
            foreach (TimeSeriesPayload payload in message.Payload)
            {
                payload.Validate();
            }
        }

        /// <summary>
        /// Validates the specified payload to ensure mandatory fields have been set.
        /// </summary>
        /// <param name="payload">The payload.</param>
        /// <exception cref="ArgumentNullException">payload</exception>
        /// <exception cref="ArgumentException">
        /// Field 'tag' must have a value.
        /// or
        /// Field 'readings' must have a value.
        /// or
        /// Field 'payload' must have at least one entry.
        /// </exception>
        public static void Validate(this TimeSeriesPayload payload)
        {
            if (payload == null)
            {
                throw new ArgumentNullException(nameof(payload));
            }

            // Whitespace-only tags count as missing.
            if (string.IsNullOrWhiteSpace(payload.Tag))
            {
                throw new ArgumentException("Field 'tag' must have a value.", nameof(payload));
            }

            if (payload.Readings == null)
            {
                throw new ArgumentException("Field 'readings' must have a value.", nameof(payload));
            }

            if (payload.Readings.Count == 0)
            {
                throw new ArgumentException("Field 'payload' must have at least one entry.", nameof(payload));
            }

            // Every reading must pass, so one reading without a timestamp invalidates the whole
            // payload.
            foreach (TimeSeriesReading reading in payload.Readings)
            {
                reading.Validate();
            }
        }

        /// <summary>
        /// Validates the specified reading to ensure mandatory fields are set.
        /// </summary>
        /// <param name="reading">The reading.</param>
        /// <exception cref="ArgumentNullException">reading</exception>
        /// <exception cref="ArgumentException">Field 'timestamp' must have a value. - reading</exception>
        public static void Validate(this TimeSeriesReading reading)
        {
            if (reading == null)
            {
                throw new ArgumentNullException(nameof(reading));
            }

            // Only presence is checked here. The timestamp text is not parsed.
            if (string.IsNullOrWhiteSpace(reading.Timestamp))
            {
                throw new ArgumentException("Field 'timestamp' must have a value.", nameof(reading));
            }
        }

        /// <summary>
        /// Sets the agent host name using the current machine host.
        /// </summary>
        /// <param name="information">The information.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static void SetAgentHostName(this SiteInformation information)
        {
            // A null target is ignored rather than thrown on.
            if (information == null)
            {
                return;
            }

            // Any failure to resolve the host name leaves AgentHost at its previous value.
            try
            {
                information.AgentHost = System.Net.Dns.GetHostName();
            }
            catch (Exception)
            {
                // ignore
            }
        }

        /// <summary>
        /// Computes the signature.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>The base64-encoded hash value.</returns>
        public static string ComputeSignature(this string input)
        {
            // The key is the fixed SiteInformationHashKey, so the same input always gives the same
            // 28-character Base64 string for the 20-byte HMAC-SHA1 hash. Encoding.GetBytes throws
            // on a null input.
            using (HMAC hmac = HMAC.Create("HMACSHA1"))
            {
                hmac.Key = SiteInformationHashKey;
                byte[] inputBytes = Encoding.UTF8.GetBytes(input);
                byte[] hash = hmac.ComputeHash(inputBytes);

                return Convert.ToBase64String(hash);
            }
        }

        /// <summary>
        /// Formats a UTC date and time to an ISO 8601 representation.
        /// </summary>
        /// <param name="timestampUtc">The timestamp in UTC.</param>
        public static string FormatTimestamp(this DateTime timestampUtc)
        {
            // Whole-second form is chosen whenever Millisecond is 0, otherwise six fractional
            // digits are written, e.g. "…T12:30:05Z" versus "…T12:30:05.250000Z".
            string format = timestampUtc.Millisecond == 0 ? "yyyy-MM-ddTHH:mm:ssZ" : "yyyy-MM-ddTHH:mm:ss.ffffffZ";
            // SpecifyKind only relabels the value and does not convert it, so callers must already
            // pass UTC. A local time would be written unchanged with a Z suffix.
            timestampUtc = DateTime.SpecifyKind(timestampUtc, DateTimeKind.Utc);
            return timestampUtc.ToString(format);
        }

        /// <summary>
        /// Rounds double values to four significant digits.
        /// </summary>
        /// <param name="value">The value to format.</param>
        /// <returns>The formatted value.</returns>
        public static object FormatValue(this object value)
        {
            // Null and non-floating types are returned as they are.
            if (value != null)
            {
                if (value is double || value is float)
                {
                    // This rounds to four decimal places, not four significant digits, using
                    // banker's rounding: 3.14159 becomes 3.1416. A float comes back boxed as a
                    // double.
                    value = Math.Round(Convert.ToDouble(value, CultureInfo.InvariantCulture), 4);
                }
            }

            return value;
        }

        /// <summary>
        /// Attempts to parses the timestamp using the invariant culture and converting to UTC.
        /// </summary>
        /// <param name="timestamp">The timestamp.</param>
        /// <param name="value">The value.</param>
        /// <returns>The date and time in UTC.</returns>
        public static bool TryParseTimestamp(this string timestamp, out DateTime value)
        {
            // A string carrying Z or an offset is converted to UTC. On failure, including a null
            // input, it returns false and value is DateTime.MinValue.
            return DateTime.TryParse(timestamp, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out value);
        }

        /// <summary>
        /// Attempts to parse the date and time the message was generated.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="generatedAt">The parsed generation time.</param>
        public static bool TryGetGeneratedAt(this CloudAgentMessage message, out DateTime generatedAt)
        {
            // Set before the null check so the out value is defined on every false return.
            generatedAt = DateTime.MinValue;
            if (message == null)
            {
                return false;
            }

            return message.GeneratedAt.TryParseTimestamp(out generatedAt);
        }

        /// <summary>
        /// Determines whether the specified message has a correlation identifier.
        /// </summary>
        /// <param name="message">The message to check.</param>
        /// <returns><c>true</c> if the specified message has a correlation identifier; otherwise, <c>false</c>.</returns>
        public static bool HasCorrelationId(this CloudAgentMessage message)
        {
            // A null message and a whitespace-only identifier both count as having no correlation
            // identifier.
            return !string.IsNullOrWhiteSpace(message?.CorrelationId);
        }

        /// <summary>
        /// Converts the payload into the expected type.
        /// </summary>
        /// <typeparam name="T">Expected object type.</typeparam>
        /// <param name="message">The message.</param>
        /// <returns>The converted object if conversion was possible.</returns>
        public static T ConvertPayload<T>(this CloudGenericMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            // An absent payload yields default(T), which is null for reference types and zero or
            // false for value types. Callers cannot tell that apart from a real default value.
            if (string.IsNullOrWhiteSpace(message.Payload))
            {
                return default(T);
            }

            // Malformed JSON makes DeserializeObject throw. It is not turned into a default value.
            return JsonConvert.DeserializeObject<T>(message.Payload);
        }
    }
}
