/*
 * Base class that lets an object log through its own ILogWriter, falling back to the global
 * CloudLog writer when none is set. It calls the writer directly, so these entries are not counted
 * by CloudLog or stored in its cache.
 */
using System;

namespace DraveDex.Cloud.Core
{
    public abstract class LocalLogWriterObject
    {
        private ILogWriter _localLogWriter;

        /// <summary>
        /// Passing null switches back to CloudLog.Instance.
        /// </summary>
        public void SetLocalLogWriter(ILogWriter localLogWriter)
        {
            _localLogWriter = localLogWriter;
        }

        protected void LogVerbose(string target, string toLog, Exception exception)
        {
            Write(CloudLogPriority.Diagnostic, target, toLog, exception);
        }

        protected void LogInformation(string target, string toLog, Exception exception)
        {
            Write(CloudLogPriority.Information, target, toLog, exception);
        }

        protected void LogWarning(string target, string toLog, Exception exception)
        {
            Write(CloudLogPriority.Warning, target, toLog, exception);
        }

        protected void LogError(string target, string toLog, Exception exception)
        {
            Write(CloudLogPriority.Error, target, toLog, exception);
        }

        private void Write(CloudLogPriority priority, string target, string message, Exception exception)
        {
            // The fallback is looked up on every write, so it throws if CloudLog was never
            // initialized.
            var logger = _localLogWriter ?? CloudLog.Instance;

            logger.Write(priority, target, message, exception);
        }
    }
}
