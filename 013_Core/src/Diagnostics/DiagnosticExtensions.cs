using System;
using System.Collections.Generic;
using System.Linq;
using DraveDex.Cloud.Core.Commands;

namespace DraveDex.Cloud.Core.Diagnostics
{
    /// <summary>
    /// Extension methods used for CloudCommand support and handling for Diagnostic requests.
    /// </summary>
    public static class DiagnosticExtensions
    {
        public static bool IsTargetActive(this DiagnosticsRequestCommand command, string target, bool specificMatch)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            return IsTargetActive(command.Targets, target, specificMatch);
        }

        public static bool IsTargetActive(this DiagnosticsResetCommand command, string target, bool specificMatch)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            return IsTargetActive(command.Targets, target, specificMatch);
        }

        /// <summary>
        /// A blank target never matches. A null or empty target list means every target, so it
        /// matches unless the caller demands a specific match.
        /// </summary>
        private static bool IsTargetActive(ICollection<string> targets, string target, bool specificMatch)
        {
            if (String.IsNullOrWhiteSpace(target))
            {
                return false;
            }

            // if the targets collection is null or empty we are checking that this target is 
            // not expecting a specific match ...
            if (targets == null || targets.Count == 0)
            {
                return !specificMatch;
            }

            // otherwise use a comparer to determine a target match ...
            return targets.Any(t => target.Equals(t, StringComparison.OrdinalIgnoreCase));
        }
    }
}
