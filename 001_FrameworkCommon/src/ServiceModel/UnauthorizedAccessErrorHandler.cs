namespace Framework.Common.ServiceModel
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Dispatcher;

    using Framework.Common.Factory;
    using Framework.Interfaces.Diagnostic;
    using Framework.Interfaces.Faults;

    /// <summary>
    /// This class encapsulates an error handler for handling unauthorized access to a service method.
    /// </summary>
    public class UnauthorizedAccessErrorHandler : IErrorHandler
    {
        /// <summary>
        /// Not implemented
        /// </summary>
        /// <param name="error">The exception to be processed.</param>
        /// <param name="version">The SOAP version of the message.</param>
        /// <param name="fault">The SOAP fault message.</param>
        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
        }

        /// <summary>
        /// Logs unauthorized request faults.
        /// </summary>
        /// <param name="error">The error.</param>
        /// <returns>Always <c>true</c>.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Already handling an exception don't want another throw.")]
        public bool HandleError(Exception error)
        {
            // Only a BusinessFault whose code text is exactly "RequestNotAuthorizedFault" is
            // logged; any other error is ignored here but still returns true.
            var requestNotAuthorizedFaultException = error as FaultException<BusinessFault>;
            if (requestNotAuthorizedFaultException != null && requestNotAuthorizedFaultException.Detail.FaultCodeText == "RequestNotAuthorizedFault")
            {
                try
                {
                    // This text is built by the inspector that threw, and it names the service and
                    // the client address or identity.
                    var messageDetail = requestNotAuthorizedFaultException.Detail.Message;

                    // Resolved on each error; a failure to resolve or to log is swallowed by the
                    // catch below.
                    var logger = ObjectFactory.Resolve<ILogger>();
                    // Logged at Debug priority under the "Security" category, so rejections are
                    // visible only when debug output is enabled.
                    logger.Log(
                        "Service Model",
                        new[] { "Security" },
                        LogPriority.Debug,
                        messageDetail);
                }
                catch (Exception)
                {
                    // don't let any exception propagate out of this handler method.
                }
            }

            // When HandleError returns false, the runtime aborts the session and the instance context, 
            //  unless the instance context is being managed by the service instance.
            return true;
        }
    }
}
