/*
 * Handles a diagnostics reset. It clears the shared message statistics when the command names
 * MessageStatistics or lists no targets. It then calls ResetPlatformDiagnostics so a subclass can
 * reset its own data, and that method's return value becomes the command response.
 */
using System;
using DraveDex.Cloud.Core.Commands;
using DraveDex.Cloud.Core.Transport;

namespace DraveDex.Cloud.Core.Diagnostics
{
    public class DiagnosticResetCommandHandler : CommandHandlerBase<DiagnosticsResetCommand>
    {
        protected override CloudCommandResponse Process(DiagnosticsResetCommand command, ICloudDataSender sender)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            if (command.IsTargetActive(DiagnosticRequestCommandHandler.MessageStatistics, false))
            {
                CloudMessageDiagnostic.Instance.Reset();
            }

            return ResetPlatformDiagnostics(command);
        }

        /// <summary>
        /// The base version resets nothing and returns null as the response.
        /// </summary>
        protected virtual CloudCommandResponse ResetPlatformDiagnostics(DiagnosticsResetCommand command)
        {
            return null;
        }
    }
}
