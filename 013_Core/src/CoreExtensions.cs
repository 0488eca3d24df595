using System;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using Newtonsoft.Json.Linq;
using DraveDex.Cloud.Core.Commands;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Core
{
    /// <summary>
    /// Provides extensions for core types and other utilities for the shared library.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public static class CoreExtensions
    {
        /// <summary>
        /// Indicates whether the specified <paramref name="message"/> has the given string
        /// in the <see cref="CloudAgentMessage.ContentType"/> property.
        /// </summary>
        /// <param name="message">
        /// Message to evaluate the content type for.
        /// </param>
        /// <param name="contentType">
        /// Content type to test for on the specified <paramref name="message"/>.
        /// </param>
        /// <returns>
        /// <c>true</c> if the message is non-null and the content type of the message is the 
        /// same as the reference string. Comparison is ordinal.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="contentType"/> parameter is <c>null</c>.
        /// </exception>
        public static bool IsContentType(this CloudAgentMessage message, string contentType)
        {
            // A null message returns false before the contentType check, so a null contentType
            // only throws for a non-null message.
            if (message == null) return false;
            if (contentType == null) throw new ArgumentNullException(nameof(contentType));

            // A null ContentType on the message compares as not equal.
            return contentType.Equals(message.ContentType, StringComparison.Ordinal);
        }

        /// <summary>
        /// Treats the setting with the specified key as a Boolean argument.
        /// </summary>
        /// <param name="key">
        /// Setting name to treat as a Boolean argument.
        /// </param>
        /// <returns>
        /// <c>true</c> if the key is a valid Boolean that is <c>true</c>; otherwise <c>false</c>. 
        /// </returns>
        public static bool IsSettingActive(this string key)
        {
            if (string.IsNullOrWhiteSpace(key)) return false;

            // A missing setting reads as null and fails to parse, giving false. bool.TryParse
            // ignores case and surrounding whitespace.
            if (bool.TryParse(ConfigurationManager.AppSettings[key], out bool active) == false) return false;
            return active;
        }

        /// <summary>
        /// Deserializes the the numeric value setting with the specified key.
        /// </summary>
        /// <param name="key">
        /// Value of the setting to parse.
        /// </param>
        /// <param name="defaultValue">
        /// Default setting to return if the <paramref name="key"/> cannot be deserialized.
        /// </param>
        /// <returns>
        /// Deserialized value of the setting with the specified <paramref name="key"/>; otherwise, the
        /// specified <paramref name="defaultValue"/>.
        /// </returns>
        public static int ReadSetting(this string key, int defaultValue)
        {
            // TryParse sets its out value to 0 on failure. Without the reset below, a missing or
            // malformed setting would return 0 instead of defaultValue.
            var value = defaultValue;

            if (string.IsNullOrWhiteSpace(key) == false) 
            {
                // use default value if deserialization fails
                if (int.TryParse(ConfigurationManager.AppSettings[key], out value) == false)
                {
                    value = defaultValue;
                }
            }
            return value;
        }

        /// <summary>
        /// Provides a summary of the specified message for purposes of log file storage. 
        /// </summary>
        /// <param name="message">
        /// Message to summarize.
        /// </param>
        /// <param name="maxLength">
        /// Limit to the amount of text to return. Defaults to 2kb.
        /// </param>
        /// <returns>
        /// Summarized text of the specified <paramref name="message"/> (that is the JSON portion) if it exceeds
        /// the max length. Text is not modified if the total length is less than the <paramref name="maxLength"/>.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed")]
        public static string SummarizeMessage(this string message, int maxLength = 2048)
        {
            // Null, empty and whitespace input all give the placeholder rather than an exception.
            if (string.IsNullOrWhiteSpace(message)) return "<no data>";

            var summary = MessageSerializer.ExtractJsonText(message);

            if (summary.Length > maxLength)
            {
                // The suffix makes the result longer than maxLength. For example, the default of
                // 2048 yields 2051 characters.
                summary = summary.Substring(0, maxLength) + "...";
            }

            return summary;
        }

        /// <summary>
        /// Truncates the specified text to the given number of characters.
        /// </summary>
        /// <param name="text">
        /// Text to truncate.
        /// </param>
        /// <param name="length">
        /// Number of characters to salvage from the <paramref name="text"/>.
        /// </param>
        /// <returns>
        /// The first N <paramref name="length"/> of the <paramref name="text"/> or the entire text if the
        /// length of <paramref name="text"/> is less than N or <paramref name="text"/> is <c>null</c>.
        /// </returns>
        public static string Truncate(this string text, int length)
        {
            var value = text;

            if (text != null && text.Length > length)
            {
                // Same suffix rule: length 10 gives 13 characters. Text exactly length characters
                // long is returned unchanged. A negative length makes Substring throw.
                value = text.Substring(0, length) + "...";
            }

            return value;
        }

        /// <summary>
        /// Gets a value indicating whether the specified JSON object represents a cloud agent command.
        /// </summary>
        /// <param name="data">
        /// Command received payload from the cloud agent.
        /// </param>
        /// <param name="commandName">
        /// Command name to test (optional).
        /// </param>
        /// <param name="requiredProperties">
        /// Properties required on the command other than the command name (optional).
        /// </param>
        /// <returns>
        /// <c>true</c> if the specified data represents a command and has the specified property names (if specified)
        /// and values (if specified); otherwise <c>false</c>.
        /// </returns>
        public static bool IsCommand(this JObject data, string commandName, params string[] requiredProperties)
        {
            if (data == null) return false;

            // A missing "name" property gives null, so a null commandName matches a payload that
            // has no name.
            var validCommand = data["name"]?.ToString() == commandName;

            if (validCommand && requiredProperties != null && requiredProperties.Length > 0)
            {
                // Checks presence only. A property holding JSON null is a JToken, not a C# null,
                // so it counts as present.
                return System.Linq.Enumerable.All(requiredProperties, required => data[required] != null);
            }
            
            return validCommand;
        }

        /// <summary>
        /// Checks that this <paramref name="command"/> has the <see cref="UpdateTagListCommand.AgentHost"/>
        /// set to this cloud site host.
        /// </summary>
        /// <param name="command">
        /// Command to test.
        /// </param>
        /// <returns>
        /// <c>true</c> if the command is destined for this host; otherwise <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="command"/> is <c>null</c>.
        /// </exception>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static bool IsSameHost(this UpdateTagListCommand command)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));

            // An empty or whitespace AgentHost is accepted as this host.
            if (string.IsNullOrWhiteSpace(command.AgentHost)) return true;

            try
            {
                // Host names are compared without regard to case. Any failure resolving the local
                // name falls through to true, so a lookup error never rejects a command.
                var hostName = Dns.GetHostName();
                return command.AgentHost.Equals(hostName, StringComparison.InvariantCultureIgnoreCase);
            }
            catch(Exception)
            {
                // make it seem like this is the correct host if we don't have the right permissions or
                // something else is wrong that prevents us from resolving the host name
                return true;
            }
        }

        public static void DisposeIfDisposable(this object candidate)
        {
            // A null candidate fails the pattern match, so null is a no-op.
            if (candidate is IDisposable disposable)
            {
                disposable.Dispose();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the specifed <paramref name="command"/> is <c>null</c> or is the specified
        /// command type (case insensitive comparison).
        /// </summary>
        /// <param name="command">
        /// Command to test (<c>null</c> is valid and will return <c>false</c>.
        /// </param>
        /// <param name="typeName">
        /// Valid command type name to test the <paramref name="command"/> against.
        /// </param>
        /// <returns>
        /// <c>true</c> if the <paramref name="command"/> is a case insensitive match for the specified 
        /// <paramref name="typeName"/>; otherwise <c>false</c>.
        /// </returns>
        public static bool IsCommandType(this CloudCommand command, string typeName)
        {
            // A null typeName is compared as empty, so it matches only a command whose Name is
            // empty. A null Name never matches.
            if (command == null) return false;
            
            // evaluate the equality and cover the case where command has a null name
            return (typeName ?? string.Empty).Equals(command.Name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
