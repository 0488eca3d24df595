/*
 * Create is Wrap with no inner exception, and Wrap picks the constructor that inherits a
 * ModuleException inner's error identifier.
 */
using System;

namespace Framework.Common.Exceptions
{
    public class ModuleExceptionFactory : IModuleExceptionFactory
    {
        public ModuleException Create(string format, params object[] arg)
        {
            return (this.Wrap(null, format, arg));
        }

        public ModuleException Wrap(Exception inner, string format, params object[] arg)
        {
            return (inner is ModuleException ? new ModuleException(string.Format(format, arg), (ModuleException)inner) : new ModuleException(string.Format(format, arg), inner));
        }
    }
}
