/*
 * An ILogger that can echo each entry's message to the console and then forwards the full entry to
 * the ILogger resolved from ObjectFactory.
 */
#region Using Directives

using System;

using Framework.Common.Factory;
using Framework.Interfaces.Diagnostic;

#endregion Using Directives

namespace Framework.Common.ServiceModel
{
    [LogCollector]
    public class ServiceHostLogger : ILogger
    {
        #region Fields

        private ILogger _Logger;

        #endregion Fields

        #region Constructors

        #endregion Constructors

        #region Properties

        private ILogger Logger
        {
            // Resolved on first use and cached for later entries.
            get { return _Logger ?? (_Logger = ObjectFactory.Resolve<ILogger>()); }
        }

        public bool ConsoleMode { get; set; }
        #endregion Properties

        #region Methods

        public void Log(LogEntry entry)
        {
            if (entry == null)
            {
                // Null entries are dropped before either output.
                return;
            }

            if (ConsoleMode)
            {
                Console.WriteLine(entry.Message);
            }

            Logger.Log(entry);
        }

        #endregion Methods
    }
}
