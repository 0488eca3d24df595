using System;
using System.Collections.Generic;
using System.Linq;
using Framework.Common.Factory;
using Framework.Interfaces.Diagnostic;
using Unity;
using System.Reflection;

namespace Framework.Common.ClientServices
{
    /// <summary>
    /// Wraps the implementation of ILogger to determine 
    /// the best inplementation of ILogger that should be used.
    /// </summary>
    [LogCollector]
    public class LoggerClient : ServiceFactory, ILogger
    {
        /// <summary>Construct a LoggingClient.</summary>
        /// <param name="location">Required for FaultException if a fault occurs.</param>
        public LoggerClient(string location)
            : base(location)
        {
        }

        /// <summary>
        /// When not null the categories are placed at the beginning of all categories that are logged.
        /// </summary>
        /// <remarks>Input categories already present in this collection are not added a second time.</remarks>
        public IEnumerable<string> ClientCategories { get; set; }

        /// <summary>
        /// Logs all information to the local Logger.
        /// </summary>
        /// <param name="entry">LogEntry to be logged</param>
        public void Log(LogEntry entry)
        {
            // The entry is passed through unchanged. ClientCategories is not applied and Location
            // is not filled in for this overload.
            Logger.Log(entry);
        }

        /// <summary>Logs an error.</summary>
        /// <remarks>
        /// Does NOT throw an <see cref="Exception" /> (assumes client does). 
        /// </remarks> 
        /// <param name="categories">The list of Categories to be used in the logger.</param> 
        /// <param name="priority">The LogPriority to define the priority of this message.</param> 
        /// <param name="errorMessage">The error message associated with the error.</param>  
        /// <seealso cref="LogPriority.Error"/>
        public void Log(IEnumerable<string> categories, LogPriority priority, string errorMessage)
        {
            // Location comes from the ServiceFactory base, set by the constructor argument.
            Logger.Log(Location, BuildClientCategories(categories), priority, errorMessage);
        }

        /// <summary>Logs an error.</summary>
        /// <remarks>
        /// Does NOT throw an <see cref="Exception" /> (assumes client does). 
        /// </remarks> 
        /// <param name="categories">The list of Categories to be used in the logger.</param> 
        /// <param name="extendedInformation">The extended information, such as an object or exception.</param>
        /// <param name="priority">The LogPriority to define the priority of this message.</param> 
        /// <param name="errorMessage">The error message associated with the error.</param>  
        /// <seealso cref="LogPriority.Error"/>
        public void Log(IEnumerable<string> categories, object extendedInformation, LogPriority priority, string errorMessage)
        {
            var entry = LogEntry.Create(Location, BuildClientCategories(categories), priority, errorMessage);
            // ExtendedInformation can only be set after creation, because LogEntry.Create takes no
            // such argument.
            entry.ExtendedInformation = extendedInformation;
            Logger.Log(entry);
        }   

        /// <summary>Logs an error with the given parameters.</summary>
        /// <remarks>
        /// Does NOT throw an <see cref="Exception" /> (assumes client does). 
        /// </remarks> 
        /// <param name="categories">The list of Categories to be used in the logger.</param> 
        /// <param name="priority">The LogPriority to define the priority of this message.</param> 
        /// <param name="format">The format of the error message</param> 
        /// <param name="arg">Values to be injected into the error message.</param> 
        /// <seealso cref="LogPriority.Error"/>   
        public void Log(IEnumerable<string> categories, LogPriority priority, string format, params object[] arg)
        {
            // The message is formatted here, so the called overload receives final text and no
            // arguments.
            var errorMessage = format.SafeStringFormat(arg);
            Log(categories, priority, errorMessage);
        }

        /// <summary>Logs a verbose message.</summary>
        /// <param name="categories">List of categories to be used in the logger.</param>
        /// <param name="format">String message.</param>
        /// <param name="arg">Message parameters.</param>
        public void LogVerbose(IEnumerable<string> categories, string format, params object[] arg)
        {
            Log(categories, LogPriority.Verbose, format, arg);
        }

        /// <summary>Logs a debug message.</summary>
        /// <param name="categories">List of categories to be used in the logger.</param>
        /// <param name="format">String message.</param>
        /// <param name="arg">Message parameters.</param>
        public void LogDebug(IEnumerable<string> categories, string format, params object[] arg)
        {
            Log(categories, LogPriority.Debug, format, arg);
        }

        /// <summary>Logs informational typed messages.</summary>
        /// <param name="categories">List of categories to be used in the logger.</param>
        /// <param name="format">String message.</param>
        /// <param name="arg">Message parameters.</param>
        public void LogInformation(IEnumerable<string> categories, string format, params object[] arg)
        {
            Log(categories, LogPriority.Information, format, arg);
        }

        /// <summary>Logs warning typed messages.</summary>
        /// <param name="categories">List of categories to be used in the logger.</param>
        /// <param name="format">String message.</param>
        /// <param name="arg">Message parameters.</param>
        public void LogWarning(IEnumerable<string> categories, string format, params object[] arg)
        {
            Log(categories, LogPriority.Warning, format, arg);
        }

        /// <summary>Logs warning typed messages.</summary>
        /// <param name="exception">Exception</param>
        /// <param name="categories">List of categories to be used in the logger.</param>
        /// <param name="format">String message.</param>
        /// <param name="args">Message parameters.</param>
        public void LogWarning(Exception exception, IEnumerable<string> categories, string format, params object[] args)
        {
            var errorMessage = format.SafeStringFormat(args);
            // The exception travels as ExtendedInformation through the four-argument overload, not
            // as text in the message.
            Log(categories, exception, LogPriority.Warning, errorMessage);
        }

        /// <summary>Logs an error message.</summary>
        /// <param name="categories">List of categories to be used in the logger.</param>
        /// <param name="format">String message.</param>
        /// <param name="args">Message parameters.</param>
        public void LogError(IEnumerable<string> categories, string format, params object[] args)
        {
            Log(categories, LogPriority.Error, format, args);
        }

        /// <summary>Logs an error message.</summary>
        /// <param name="exception">Exception</param>
        /// <param name="categories">List of categories to be used in the logger.</param>
        /// <param name="format">String message.</param>
        /// <param name="args">Message parameters.</param>
        public void LogError(Exception exception, IEnumerable<string> categories, string format, params object[] args)
        {
            var errorMessage = format.SafeStringFormat(args);
            Log(categories, exception, LogPriority.Error, errorMessage);
        }

        /// <summary>
        /// If ClientCategories is null, the input is returned as is, and it may be null. Otherwise
        /// ClientCategories come first, followed by input categories not yet present, compared with
        /// case-sensitive ordinal equality. For example, client {"A","B"} with input {"B","C","C"}
        /// gives {"A","B","C"}. Duplicates inside ClientCategories are kept.
        /// </summary>
        private IEnumerable<string> BuildClientCategories(IEnumerable<string> input)
        {
            var result = input;
            if (ClientCategories != null)
            {
                // Copying means ClientCategories itself is never modified by a log call.
                var categories = new List<string>(ClientCategories);

                if (input != null)
                {
                    // Where is evaluated lazily against the growing list, so repeats within the
                    // input are also dropped.
                    foreach (var inputCategory in input.Where(inputCategory => !categories.Contains(inputCategory))) { 
                        categories.Add(inputCategory);
                    }
                }
                result = categories;
            }
            return result;
        }

        #region Methods for logging class method start and complete

        /// <summary>Writes a log statement that reflects method start.</summary> 
        /// <param name="currentMethod">Current method, looks like: MethodBase.GetCurrentMethod()</param>
        public void LogMethodStart(MemberInfo currentMethod)
        {
            LogMethodStart(currentMethod, null);
        }

        /// <summary>Writes a log statement that reflects method start.</summary> 
        /// <param name="currentMethod">Current method, looks like: MethodBase.GetCurrentMethod()</param>
        /// <param name="categories">The explicit categories for this logging method.</param>
        public void LogMethodStart(MemberInfo currentMethod, IEnumerable<string> categories)
        {
            // The null check runs before anything is logged, so a null member logs nothing.
            if (currentMethod == null)
                throw new ArgumentNullException("currentMethod");
            // Method start and completion are logged at Verbose priority, with only the member
            // name in the message.
            LogVerbose(categories, FrameworkCommonResources.MethodStarting_1, currentMethod.Name);
        }

        /// <summary>Writes a log statement that reflects method completion.</summary> 
        /// <param name="currentMethod">Current method, looks like: MethodBase.GetCurrentMethod()</param>
        public void LogMethodComplete(MemberInfo currentMethod)
        {
            LogMethodComplete(currentMethod, null);
        }

        /// <summary>Writes a log statement that reflects method completion.</summary> 
        /// <param name="currentMethod">Current method, looks like: MethodBase.GetCurrentMethod()</param>
        /// <param name="categories">The explicit categories for this logging method.</param>
        public void LogMethodComplete(MemberInfo currentMethod, IEnumerable<string> categories)
        {
            if (currentMethod == null)
                throw new ArgumentNullException("currentMethod");
            LogVerbose(categories, FrameworkCommonResources.MethodCompleted_1, currentMethod.Name);
        }
        #endregion


    }
}
