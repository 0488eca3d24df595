/*
 * Keeps one process-wide record of the cloud connection state. Update stores the connected flag
 * and reason and stamps the current UTC time. GetDiagnostic returns a new snapshot of all three
 * values. Both methods take the same lock, so a snapshot never pairs the flag from one update with
 * the reason from another.
 */
using System;

namespace DraveDex.Cloud.Core.Diagnostics
{
    public static class CloudConnectionDiagnostics
    {
        private static bool _connected = false;
        private static string _reason = "Unknown";
        /// <summary>
        /// Until the first Update, a snapshot reports disconnected, reason "Unknown" and the time
        /// the class was initialized.
        /// </summary>
        private static DateTime _lastUpdateUtc = DateTime.UtcNow;

        private static readonly Object SyncLock = new object();

        public static void Update(bool connected, string reason)
        {
            lock (SyncLock)
            {
                _connected = connected;
                _reason = reason;
                _lastUpdateUtc = DateTime.UtcNow;
            }
        }

        public static ConnectionDiagnostic GetDiagnostic()
        {
            lock (SyncLock)
            {
                return new ConnectionDiagnostic
                {
                    Connected = _connected,
                    Reason = _reason,
                    LastUpdateUTC = _lastUpdateUtc
                };
            }
        }
    }
}
