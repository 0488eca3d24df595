using System;
using System.ServiceModel;
using Framework.Interfaces.Diagnostic;
using Framework.Common.Factory;
using Framework.Common.Auditing;

namespace Framework.Common.Exceptions
{
    /// <summary>
    /// Facilitates error handling by providing tools to create and wrap exceptions.
    /// 
    /// Also provides Logging and Auditing tools, to assist with decorating code to appropriately 
    /// log calls, capture message details and data and handle those exceptions
    /// </summary>
    [LogCollector]
    public class ExceptionAssistant
    {

        /// <summary>
        /// The logger and auditor are not resolved in the constructor but on first use. A
        /// resolution failure therefore surfaces at the first log or audit call, not at
        /// construction.
        /// </summary>
        private ILogger _logger;
        private IAuditLog _auditor;

        /// <summary>
        /// Source is the type name appended with the method name 
        /// </summary>
        public string Source { get; private set; }

        /// <summary>
        /// Exception factory
        /// </summary>
        public IModuleExceptionFactory ExceptionFactory { get; set; }

        /// <summary>
        /// Constructor, identify the source of the operations that the assistant is helping with.
        /// </summary>
        public ExceptionAssistant(string source)
        {
            // Null and empty values are rejected, but a whitespace-only source is accepted.
            if (String.IsNullOrEmpty(source))
            {
                throw new ArgumentException(FrameworkCommonResources.ArgumentMustHaveValue, "source");
            }

            this.Source = source;
            // A default factory is set here. The property is public and settable, so callers may
            // replace it after construction.
            this.ExceptionFactory = new ModuleExceptionFactory();
        }

        /// <summary>
        /// Create an exception from the Framework's exception factory.
        /// </summary>
        public ModuleException Create(string format, params object[] arg)
        {
            return this.ExceptionFactory.Create(format, arg);
        }

        /// <summary>
        /// Wrap an exception, with a standard message identifying the basic 
        /// problem (such as "ExecuteNonQuery error")
        /// </summary>
        public ModuleException Wrap(Exception inner, string format, params object[] arg)
        {
            return this.ExceptionFactory.Wrap(inner, format, arg);
        }

        /// <summary>
        /// Log a debug log entry containing the exception and some formatted message.
        /// </summary>
        public void LogDebug(Exception exception, string format, params object[] arg)
        {
            // The message is formatted with string.Format at log time, so a format that references
            // more arguments than arg holds throws FormatException. The exception itself travels
            // in ExtendedInformation, not in the message text.
            var entry = LogEntry.Create(this.Source, null, LogPriority.Debug, string.Format(format, arg));
            entry.ExtendedInformation = exception;
            Logger.Log(entry);
        }

        /// <summary>
        /// Generate an audit log entry for an unhandled exception and some method arguments.
        /// </summary>
        /// <remarks>
        /// This is intended to audit exceptions at critical boundaries in the architecture where
        /// an exception must be handled and can no longer be propagated (WCF operation contract,
        /// threaded operation, etc).
        /// </remarks>
        public void AuditUnhandledException(Exception exception, string format, params object[] arg)
        {
            // Passing a null args array straight to string.Format would throw. Instead one empty
            // string is supplied, so a "{0}" placeholder formats as empty.
            if (arg == null)
                Auditor.WriteUnhandledException(this.Source, exception, string.Format(format, string.Empty));
            else
                Auditor.WriteUnhandledException(this.Source, exception, string.Format(format, arg));
        }

        /// <summary>
        /// Logger, resolved from the object factory on demand if necessary.
        /// </summary>
        private ILogger Logger
        {
            get
            {
                if (this._logger == null)
                {
                    this._logger = ObjectFactory.Resolve<ILogger>();
                }

                return this._logger;
            }
        }

        /// <summary>
        /// Auditor, resolved from the object factory on demand if necessary.
        /// </summary>
        private IAuditLog Auditor
        {
            get
            {
                if (this._auditor == null)
                {
                    this._auditor = ObjectFactory.Resolve<IAuditLog>();
                }

                return this._auditor;
            }
        }
    }
}
