using System;
using System.Resources;
using System.ServiceModel;
using System.Threading;
using Framework.Common.Exceptions;
using ClientServicesResources = Framework.Common.ClientServices.ClientServicesResources;

namespace Framework.Common.ClientServices
{
    /// <summary>
    /// A retry object that will execute a function with a prescribed <seealso cref="ContinueEvaluator"/> 
    /// and <seealso cref="SleepTimeEvaluator"/> to determine the criteria for stopping the retry attempts
    /// and the amount of time to delay between retry attempts.  Since each project most likely has
    /// a different retry attempts and sleep time algorithms, these are delegates that can be set by the client
    /// of the Retry object.  There are simple default implementations for both of these delegates.
    /// </summary>
    public class Retry
    {
        private RetrySettings _retrySettings;

        #region Constructor overloads

        /// <summary>
        /// Initializes a new instance of the <see cref="Retry"/> class.
        /// </summary>
        /// <param name="continueEvaluator">Delegate that determines whether to retry.</param>
        /// <param name="sleepTimeEvaluator">Delegate that determines how long to sleep between attempts.</param>
        /// <param name="retrySettingsName">String containing name of retry settings to use, set in Framework.Common.RetrySettingsManager.RetrySettings section in configuration file.</param>
        public Retry(ContinueEvaluator continueEvaluator, SleepTimeEvaluator sleepTimeEvaluator, string retrySettingsName)
        {
            if (continueEvaluator == null) throw new ArgumentNullException("continueEvaluator");
            if (sleepTimeEvaluator == null) throw new ArgumentNullException("sleepTimeEvaluator");

            RetrySettingsName = retrySettingsName;
            ContinueEvaluator = continueEvaluator;
            SleepTimeEvaluator = sleepTimeEvaluator;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Retry"/> class.
        /// </summary>
        /// <param name="continueEvaluator">Delegate that determines whether to retry.</param>
        /// <param name="sleepTimeEvaluator">Delegate that determines how long to sleep between attempts.</param>
        /// <param name="retrySettings">Object containing retry settings to use.</param>
        public Retry(ContinueEvaluator continueEvaluator, SleepTimeEvaluator sleepTimeEvaluator, RetrySettings retrySettings)
        {
            if (continueEvaluator == null) throw new ArgumentNullException("continueEvaluator");
            if (sleepTimeEvaluator == null) throw new ArgumentNullException("sleepTimeEvaluator");


            RetrySettings = retrySettings;
            ContinueEvaluator = continueEvaluator;
            SleepTimeEvaluator = sleepTimeEvaluator;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Retry"/> class.
        /// </summary>
        /// <param name="retrySettings">Object containing retry settings to use.</param>
        public Retry(RetrySettings retrySettings) : 
            this(new ContinueEvaluator(RetryAttemptContinueEvaluator), new SleepTimeEvaluator(SimpleSleepTimeEvaluator), retrySettings)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Retry"/> class.
        /// </summary>
        /// <param name="retrySettingsName">String containing name of retry settings to use, set in Framework.Common.RetrySettingsManager.RetrySettings section in configuration file.</param>
        public Retry(string retrySettingsName) :
            this(new ContinueEvaluator(RetryAttemptContinueEvaluator), new SleepTimeEvaluator(SimpleSleepTimeEvaluator), retrySettingsName)
        {
        }

        #endregion Constructor overloads

        /// <summary>
        /// Gets or sets ActionDescription, the description of the wrapped action that will be used as a statement to append to exceptions.
        /// </summary>
        public string ActionDescription
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets Exception, the last exception to occur.
        /// </summary>
        public Exception LastException
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets CurrentRetryAttempt, the current iteration number of retry attempts.
        /// </summary>
        public int CurrentRetryAttempt
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets ContinueEvaluator, the delegate that determines whether to continue retrying.
        /// </summary>
        public ContinueEvaluator ContinueEvaluator
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets SleepTimeEvaluator, the delegate that determines how long to sleep between retry attempts.
        /// </summary>
        public SleepTimeEvaluator SleepTimeEvaluator
        {
            get; set;
        }

        /// <summary>
        /// Gets name of retry settings, used to retrieve retry settings from transient storage.
        /// <seealso cref="RetrySettingsManager" />
        /// </summary>
        private string RetrySettingsName
        {
            get;
        }

        /// <summary>
        /// Gets or sets containing current retry attempts settings.
        /// <seealso cref="RetrySettings" />
        /// </summary>
        private RetrySettings RetrySettings
        {
            get { return (_retrySettings) ?? (_retrySettings = RetrySettingsManager.TryGetRetrySettings(RetrySettingsName)); }
            set { _retrySettings = value; }
        }

        /// <summary>
        /// Performs the specified action with the sepecified <seealso cref="ContinueEvaluator"/> and <seealso cref="SleepTimeEvaluator"/>.
        /// </summary>
        /// <param name="action">The action to execute with retry attempts.</param>
        public void Execute(Action action)
        {
            ExecuteWithRetry(action);
        }

        /// <summary>
        /// Performs a function with the specified <seealso cref="ContinueEvaluator"/> and <seealso cref="SleepTimeEvaluator"/>.
        /// </summary>
        /// <typeparam name="TResult">The return type of the function.</typeparam>
        /// <param name="function">The function to execute with retry attempts.</param>
        /// <returns>Returns the return type of the function.</returns>
        public TResult Execute<TResult>(Func<TResult> function)
        {
            if (function == null) throw new ArgumentNullException("function");

            TResult result = default(TResult);
            
            ExecuteWithRetry(delegate
            {
                result = function();
            });

            return result;
        }

        /// <summary>
        /// Performs a function with the specified <seealso cref="ContinueEvaluator"/> and <seealso cref="SleepTimeEvaluator"/>.
        /// </summary>
        /// <typeparam name="T1">The type of the function's parameter.</typeparam>
        /// <typeparam name="TResult">The return type of the function.</typeparam>
        /// <param name="function">The function to execute with retry attempts.</param>
        /// <param name="argument1">The function's first parameter.</param>
        /// <returns>Returns the return type of the function.</returns>
        public TResult Execute<T1, TResult>(Func<T1, TResult> function, T1 argument1)
        {
            if (function == null) throw new ArgumentNullException("function");

            TResult result = default(TResult);

            ExecuteWithRetry(delegate
            {
                result = function(argument1);
            });

            return result;
        }

        /// <summary>
        /// Performs the specified action with the sepecified <seealso cref="ContinueEvaluator"/> and <seealso cref="SleepTimeEvaluator"/>.
        /// </summary>
        /// <typeparam name="T1">The type of the action's parameter.</typeparam>
        /// <param name="action">The action to execute with retry attempts.</param>
        /// <param name="argument1">The actions's first parameter.</param>
        public void Execute<T1>(Action<T1> action, T1 argument1)
        {
            ExecuteWithRetry(delegate
            {
                action(argument1);
            });
        }

        /// <summary>
        /// Performs a function with the specified <seealso cref="ContinueEvaluator"/> and <seealso cref="SleepTimeEvaluator"/>.
        /// </summary>
        /// <typeparam name="T1">The type of the function's first parameter.</typeparam>
        /// <typeparam name="T2">The type of the function's second parameter.</typeparam>
        /// <typeparam name="TResult">The return type of the function.</typeparam>
        /// <param name="function">The function to execute with retry attempts.</param>
        /// <param name="argument1">The function's first parameter.</param>
        /// <param name="argument2">The function's second parameter.</param>
        /// <returns>Returns the return type of the function.</returns>
        public TResult Execute<T1, T2, TResult>(Func<T1, T2, TResult> function, T1 argument1, T2 argument2)
        {
            if (function == null) throw new ArgumentNullException("function");
            
            TResult result = default(TResult);
            
            ExecuteWithRetry(delegate
            {
                result = function(argument1, argument2);
            });

            return result;
        }

        /// <summary>
        /// Delegate which evaluates continue flag based on criteria such as exception type, number of retry attempts, etc.
        /// </summary>
        /// <param name="retry">Retry to act upon.</param>
        /// <returns>When true, the <paramref name="retry"/> should be executed again, when false, it should not be executed again.</returns>
        public static bool RetryAttemptContinueEvaluator(Retry retry)
        {
            if (retry == null) throw new ArgumentNullException("retry");

            if (retry.CurrentRetryAttempt == retry.RetrySettings.MaxRetryAttempts)
                CeaseRetry(retry);

            return true;
        }

        /// <summary>
        /// Simple logic used to evaluate the amount of time to sleep between retry attempts.
        /// </summary>
        /// <param name="retry">Retry to act upon.</param>
        /// <returns>Amount of time to sleep in Timespan format.</returns>
        public static TimeSpan SimpleSleepTimeEvaluator(Retry retry)
        {
            if (retry == null) throw new ArgumentNullException("retry");

            return TimeSpan.FromSeconds(retry.RetrySettings.SleepTimeInSeconds);
        }

        /// <summary>
        /// Helper method that indicates whether the exception is a communication error
        /// that the fault handler does not map to a <see cref="BusinessFault"/>.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <returns>True if exception indicates retry allowed, false otherwise.</returns>
        protected virtual bool ExceptionSupportsRetry(Exception exception)
        {
            if (exception == null) throw new ArgumentNullException("exception");

            bool supportsWCFRetry = exception is CommunicationException;
            bool isBusinessException = FaultHandler.Default.ExceptionMapsToBusinessFault(exception);
            
            return supportsWCFRetry && !isBusinessException;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Must catch general type, Fault handler helps determine whether retry is supported")]
        private void ExecuteWithRetry(Action action)
        {
            if (action == null) throw new ArgumentNullException("action");
            
            bool continueRetry = false;
            CurrentRetryAttempt = 0;
            ActionDescription = action.Target != null ? action.Target.ToString() : action.Method.ToString();

            do
            {
                try
                {
                    //Sleep before retrying, executing the action once is not considered retrying.  If the action succeeds
                    //on the first attempt, then we do not wait.
                    if (continueRetry)
                    {
                        Thread.Sleep(SleepTimeEvaluator(this));
                        CurrentRetryAttempt++;
                    }
                    
                    action();
                    break;
                }
                catch (Exception exception)
                {
                    LastException = exception;

                    //If communication errors are considered user (business) exceptions then we have nothing left to try,
                    //most likely the app class is already handling this error.
                    //If the exception must be retried, then we call the evaluator to figure out if we should retry and respond accordingly.
                    if (ExceptionSupportsRetry(exception)) 
                        continueRetry = ContinueEvaluator(this);
                    else 
                        throw;
                }
            } while (continueRetry);
        }

        private static void CeaseRetry(Retry retry)
        {
            throw new RetryFailedException(GetRetryErrorMessage(retry), retry.LastException);
        }

        private static string GetRetryErrorMessage(Retry retry)
        {
            return string.Format(ClientServicesResources.Retry_ErrorOccurred, GetRetryStatusMessage(retry), retry.LastException?.Message, retry.LastException?.InnerException?.Message);
        }

        private static string GetRetryStatusMessage(Retry retry)
        {
            return string.Format(ClientServicesResources.Retry_Status,
                                 retry.CurrentRetryAttempt,
                                 retry.RetrySettings.MaxRetryAttempts,
                                 retry.RetrySettings.SleepTimeInSeconds,
                                 retry.ActionDescription);
        }

        private static string GetExecutionMessage(Retry retry)
        {
            return string.Format(ClientServicesResources.Retry_ExecutingActionFunction_1, retry.ActionDescription);
        }

        private static string GetExecutionErrorMessage(Retry retry)
        {
            return string.Format(ClientServicesResources.Retry_ActionFunctionExecutionError_3,
                                 retry.ActionDescription,
                                 retry.RetrySettings.MaxRetryAttempts,
                                 retry.RetrySettings.SleepTimeInSeconds);
        }
    }
}
