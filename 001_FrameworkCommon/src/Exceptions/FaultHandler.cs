using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using Framework.Common.Auditing;
using Framework.Common.Factory;
using Framework.Interfaces.Diagnostic;
using Framework.Interfaces.Faults;

namespace Framework.Common.Exceptions
{
    /// <summary>
    /// Provides an implementation for converting common exceptions to appropriate 
    /// WCF faults for operation contracts
    /// </summary>
    [LogCollectorAttribute]
    public class FaultHandler
    {
        private IAuditLog _auditLog;
        private ILogger _logger;
        /// <summary>
        /// Filled on the first HandlerMap read and reused for the life of this instance.
        /// </summary>
        private Dictionary<Type, HandlerSignature> _handlerMap;

        /// <summary>
        /// Returns the Exception-Handler mapping to be used
        /// </summary>
        protected virtual Dictionary<Type, HandlerSignature> HandlerMap
        {
            get
            {
                // The first read assigns _handlerMap inside AddDefaultHandlers, so later reads
                // return the same dictionary.
                return _handlerMap ?? AddDefaultHandlers();
            }
        }

        /// <summary>
        /// Returns needed Logger for incidents
        /// </summary>
        protected ILogger Logger
        {
            get
            {
                return _logger ?? (_logger = ObjectFactory.Resolve<ILogger>());
            }
        }

        protected IAuditLog AuditLog
        {
            get
            {
                return _auditLog ?? (_auditLog = ObjectFactory.Resolve<IAuditLog>());
            }
        }

        /// <summary>
        /// A default FaultHandler which will be used with OperationContracts that do not specify
        /// a specific FaultHandler
        /// </summary>
        public static FaultHandler Default
        {
            get
            {
                // Each read builds a new instance, so the handler map and the lazily resolved
                // logger and audit log are never shared between callers.
                return new FaultHandler();
            }
        }

        #region Handler Implementation
        /// <summary>
        /// Adds the default handlers associated with commonly encountered exceptions to the 
        /// handler mapping for this instance
        /// </summary>
        /// <returns>Map containing the default exception-handler associations</returns>
        private Dictionary<Type, HandlerSignature> AddDefaultHandlers()
        {
            // Keys are matched by exact runtime type. An exception derived from TimeoutException,
            // for example, does not match and falls to the audited SystemFault default.
            _handlerMap = new Dictionary<Type, HandlerSignature>
            {
                { typeof(FaultException<SystemFault>), LogExceptionAndReturnSameFault },
                { typeof(FaultException<BusinessFault>), LogExceptionAndReturnSameFault },
                { typeof(ResolutionFailedException), FactoryTargetResolutionFailedHandler },
                { typeof(TimeoutException), GetTimeoutFault },
                { typeof(ServerTooBusyException), GetCommunicationFault },
                { typeof(EndpointNotFoundException), GetCommunicationFault }
            };

            return _handlerMap;
        }
        
        /// <summary>
        /// Common handling for all exceptions on an operation.  Uses HandlerMap, a mapping
        /// of Exception Type to a handler signature defining the action taken and the fault 
        /// returned.
        /// </summary>
        /// <param name="source">Source (service, class, method) where the exception was caught</param>
        /// <param name="ex">Exception to be handled</param>
        /// <returns>WCF Fault which conforms to the exception which was handled</returns>
        public FaultException HandleException(string source, Exception ex)
        {
            if (ex == null)
            {
                return GetNullExceptionFault(source);
            }

            HandlerSignature handler;
            // Exact type match only: base types are not searched. Unmapped types are audited as
            // unhandled and returned as a SystemFault.
            if (!HandlerMap.TryGetValue(ex.GetType(), out handler))
            {
                // Default, if the type signature is not in the map
                handler = AuditUnhandledExceptionAndReturnSystemFault;
            }

            return handler(source, ex);
        }

        /// <summary>
        /// Determines whether the specified exception maps to a system fault.
        /// This can be used to determine whether aborting of a session/connection
        /// due to an unhandled exception is appropriate
        /// </summary>
        /// <param name="exception">The exception.</param>
        public bool ExceptionMapsToSystemFault(Exception exception)
        {
            if (exception == null)
            {
                return false;
            }

            HandlerSignature handler;
            FaultException handledException = null;
            // A mapped handler is actually invoked here, with an empty source, so its logging side
            // effects still happen. Unmapped types give true without being audited, because the
            // default handler always yields a SystemFault.
            if (HandlerMap.TryGetValue(exception.GetType(), out handler))
                handledException = handler(string.Empty, exception);
            else
                return true;

            // The && binds before ?:, so this is (non-null and a SystemFault fault) ? true :
            // false.
            return handledException != null &&
                handledException is FaultException<SystemFault> ? true : false;
        }

        /// <summary>
        /// Determines whether the specified exception maps to a business fault.
        /// </summary>
        public bool ExceptionMapsToBusinessFault(Exception exception)
        {
            if (exception == null)
            {
                return false;
            }

            HandlerSignature handler;
            FaultException handledException = null;
            // Unmapped types are never business faults, since the default handler always produces
            // a SystemFault.
            if (HandlerMap.TryGetValue(exception.GetType(), out handler))
                handledException = handler(string.Empty, exception);

            return handledException != null &&
                handledException is FaultException<BusinessFault> ? true : false;
        }
        #endregion

        #region Faults
        /// <summary>
        /// Audits the exception information and returns a SystemFault; No specific fault is 
        /// defined for this type of exception, so SystemFault is the default / general type used
        /// </summary>
        protected FaultException AuditUnhandledExceptionAndReturnSystemFault(string source, Exception ex)
        {
            if (ex == null)
            {
                return GetNullExceptionFault(source);
            }


            // The full exception is audited, but only its message is copied into the fault sent to
            // the client.
            this.AuditLog.WriteUnhandledException(source, ex, ex.Message);

            var fault = new SystemFault
            {
                Message = ex.Message
            };

            var exception = Fault.CreateException(fault);
            exception.Source = source;
            return exception;
        }

        /// <summary>
        /// Returns the same exception if the exception is an instance of a FaultException;  If not, 
        /// returns a generic "Invalid Exception Type" fault;  This is a cleaner way of indicating a FaultException
        /// has been thrown to clients (thus aborting the connection)
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily",
             Justification = "This is more readable and performance is not as critical in an exception handler.")]
        protected FaultException LogExceptionAndReturnSameFault(string source, Exception ex)
        {
            if (ex == null)
            {
                return GetNullExceptionFault(source);
            }

            // Through the default map this handler only receives FaultException<SystemFault> or
            // FaultException<BusinessFault>. So the invalid-type branch below is reached only when
            // the method is called directly.
            Logger.LogDebug(source, null, ex.Message);

            return ex is FaultException ? (FaultException)ex : 
                GetInvalidExceptionTypeFault(source, typeof(FaultException));
        }
        
        /// <summary>
        /// Returns a SystemFault detailing a factory target which could not be resolved
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily",
             Justification = "This is more readable and performance is not as critical in an exception handler.")]
        protected FaultException FactoryTargetResolutionFailedHandler(string source, Exception ex)
        {
            if (ex == null)
            {
                return GetNullExceptionFault(source);
            }
            
            if (ex is ResolutionFailedException)
            {
                // Unlike the other handlers, this one logs at error level, using the message of
                // the fault it built.
                var fault = SystemFault.CreateFactoryTargetMissingException(
                    ((ResolutionFailedException)ex).Target);
                Logger.LogError(source, null, fault.Detail.Message);
                return fault;
            }

            return GetInvalidExceptionTypeFault(source, typeof(ResolutionFailedException));
        }

        /// <summary>
        /// Returns a BusinessFault indicating invalid arguments were detected 
        /// </summary>
        public static FaultException GetInvalidArgumentsFault(string source, Exception ex)
        {
            // Static and not in the default map. A null exception gets the resource message
            // instead of throwing.
            var exception = 
                BusinessFault.CreateInvalidArgumentsException(ex != null ? ex.Message : FrameworkCommonResources.FaultHandlerNullExceptionPassed);
            exception.Source = source;
            return exception;
        }

        public FaultException GetTimeoutFault(string source, Exception ex)
        {
            var exception =
                SystemFault.CreateTimeoutException(ex != null ? ex.Message : FrameworkCommonResources.FaultHandlerNullExceptionPassed);
            exception.Source = source;
            return exception;
        }

        /// <summary>
        /// Returns a SystemFault detailing a null reference exception was encountered
        /// </summary>
        protected FaultException GetNullExceptionFault(string source)
        {
            var fault = new SystemFault
            {
                Message = FrameworkCommonResources.FaultHandlerNullExceptionPassed
            };

            var exception = Fault.CreateException(fault);
            exception.Source = source;
            Logger.LogDebug(source, null, fault.Message);
            return exception;
        }

        /// <summary>
        /// Returns a SystemFault detailing an invalid exception was encountered
        /// </summary>
        protected FaultException GetInvalidExceptionTypeFault(string source, Type expectedExceptionType)
        {
            // A null expected type appears as "UNKNOWN" in the message, so this method never
            // throws on it.
            string expectedTypeName = expectedExceptionType != null ? expectedExceptionType.FullName : "UNKNOWN";
            string message = string.Format(FrameworkCommonResources.FaultHandlerUnexpectedExceptionType_1, expectedTypeName);

            var fault = new SystemFault
            {
                Message = message
            };

            var exception = Fault.CreateException(fault);
            exception.Source = source;
            Logger.LogDebug(source, null, fault.Message);
            return exception;
        }

        /// <summary>
        /// Returns a SystemFault detailing a Service Not Available Fault due to a CommunicationException
        /// </summary>
        public FaultException GetCommunicationFault(string source, Exception ex)
        {
            // Unlike the other handlers, a null exception throws here. HandleException never
            // passes null, because it handles that case before any lookup.
            if (ex == null)
            {
                throw new ArgumentNullException("ex");
            }

            var exception = SystemFault.CreateServiceNotAvailableException(ex.Message);
            exception.Source = source;
            return exception;
        }
        #endregion
    }
}
