using System;
using System.Linq;

namespace Framework.Common.ClientServices
{
    /// <summary>
    /// Provides static methods to assist in executions within the retry manager.
    /// </summary>
    public static class RetryAssistant
    {
        /// <summary>Executes a service call.</summary>
        /// <param name="action">Delegate that executes a service call.</param>
        /// <param name="retrySettingsName">Name of instance of the configured configuration.</param>
        public static void Execute(Action action, string retrySettingsName)
        {
            // A null action is silently ignored and nothing is retried.
            if (action == null) return;
            // A new Retry is built on every call from the named settings.
            var uponRetry = new Retry(retrySettingsName);
            uponRetry.Execute(action);
        }

        /// <summary>Executes a service call.</summary>
        /// <typeparam name="TResult">Type of the value returned from the function.</typeparam>
        /// <param name="function">Service call that returns a value of specified type.</param>
        /// <param name="retrySettingsName">Name of instance of the configured configuration.</param>
        /// <returns>The result of the function.</returns>
        public static TResult Execute<TResult>(Func<TResult> function, string retrySettingsName)
        {
            // Starts at default so the null-function path has something to return.
            TResult result = default(TResult);
            // A null function returns default(TResult) without calling Retry, so callers cannot
            // tell this from a real default result.
            if (function == null) return result;
            var uponRetry = new Retry(retrySettingsName);
            result = uponRetry.Execute(function);
            return result;
        }

        /// <summary>Executes a service call.</summary>
        /// <typeparam name="T1">Type of the first argument.</typeparam>
        /// <param name="action">Delegate that executes a service call.</param>
        /// <param name="argument1">Value of the first argument.</param>
        /// <param name="retrySettingsName">Name of instance of the configured configuration.</param>
        public static void Execute<T1>(Action<T1> action, T1 argument1, string retrySettingsName)
        {
            // The null-action rule matches the parameterless overload.
            if (action == null) return;
            var uponRetry = new Retry(retrySettingsName);
            // The argument is passed to Retry with the delegate rather than captured in a closure.
            uponRetry.Execute(action, argument1);
        }

        /// <summary>Executes a service call.</summary>
        /// <typeparam name="T1">Type of the first argument.</typeparam>
        /// <typeparam name="TResult">Type of the value returned from the function.</typeparam>
        /// <param name="function">Service call that returns a value of specified type.</param>
        /// <param name="argument1">Value of the first argument.</param>
        /// <param name="retrySettingsName">Name of instance of the configured configuration.</param>
        /// <returns>The result of the function.</returns>
        public static TResult Execute<T1, TResult>(Func<T1, TResult> function, T1 argument1, string retrySettingsName)
        {
            TResult result = default(TResult);
            // A null function returns default(TResult) without invoking Retry.
            if (function == null) return result;
            var uponRetry = new Retry(retrySettingsName);
            // argument1 is handed to Retry together with the function.
            result = uponRetry.Execute(function, argument1);
            return result;
        }

        /// <summary>Executes a service call.</summary>
        /// <typeparam name="T1">Type of the first argument.</typeparam>
        /// <typeparam name="T2">Type of the second argument.</typeparam>
        /// <typeparam name="TResult">Type of the value returned from the function.</typeparam>
        /// <param name="function">Service call that returns a value of specified type.</param>
        /// <param name="argument1">Value of the first argument.</param>
        /// <param name="argument2">Value of the second argument.</param>
        /// <param name="retrySettingsName">Name of instance of the configured configuration.</param>
        /// <returns>The result of the function.</returns>
        public static TResult Execute<T1, T2, TResult>(Func<T1, T2, TResult> function, T1 argument1, T2 argument2, string retrySettingsName)
        {
            TResult result = default(TResult);
            // A null function returns default(TResult) without invoking Retry.
            if (function == null) return result;
            var uponRetry = new Retry(retrySettingsName);
            // Both arguments are handed to Retry together with the function.
            result = uponRetry.Execute(function, argument1, argument2);
            return result;
        }
    }
}
