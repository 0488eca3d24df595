using System;

namespace Framework.Common.Exceptions
{
    /// <summary>
    /// Defines the methods necessary for a ModuleException Factory
    /// </summary>
    public interface IModuleExceptionFactory
    {
        /// <summary>
        /// Create a new ModuleException from the given format and arguments.
        /// </summary>
        /// <param name="format">The format string for the new exception</param>
        /// <param name="arg">The variable number of arguments for the new exception</param>
        /// <returns>The new ModuleException</returns>
        ModuleException Create(string format, params object[] arg);

        /// <summary>
        /// Wrap the given exception in a new ModuleException with the given exception as the inner exception.
        /// </summary>
        /// <param name="inner">The inner exception</param>
        /// <param name="format">The format string for the new exception</param>
        /// <param name="arg">The variable number of arguments for the new exception</param>
        /// <returns>The new ModuleException</returns>
        ModuleException Wrap(Exception inner, string format, params object[] arg);
    }
}
