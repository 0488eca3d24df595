using System;
using System.Text;

namespace ValreNex.Messaging
{
    public static class MessagingExtensions
    {
        /// <summary>
        /// Gets the message of an exception followed by the messages of its inner exceptions.
        /// </summary>
        public static string FormatExceptionMessage(this Exception exception)
        {
            if (exception == null)
                return string.Empty;

            var text = new StringBuilder(exception.Message);
            for (Exception inner = exception.InnerException; inner != null; inner = inner.InnerException)
                text.Append(" ---> ").Append(inner.Message);

            return text.ToString();
        }

        public static void DisposeIfDisposable(this object value)
        {
            (value as IDisposable)?.Dispose();
        }
    }
}
