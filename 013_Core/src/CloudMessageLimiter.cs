/*
 * Turns a byte count of pending messages into an on/off limit with hysteresis. It switches on
 * above the limit, switches off only below 80% of it, and raises ActiveChanged on each switch.
 */
using System;

namespace DraveDex.Cloud.Core
{
    public class CloudMessageLimiter
    {
        public int PickupBytes { get; private set; }
        public int DropoutBytes { get; private set; }
        public bool Active { get; private set; }

        public CloudMessageLimiter(int limit)
        {
            if (limit <= 0)
                throw new ArgumentOutOfRangeException(nameof(limit), "Limit must be greater than zero.");

            this.PickupBytes = limit;
            // Integer arithmetic: a limit of 1000 gives 800, and a limit of 7 gives 56 / 10 = 5.
            this.DropoutBytes = (this.PickupBytes * 8) / 10;
        }

        public EventHandler ActiveChanged { get; set; }

        /// <summary>
        /// Returns true while the limiter is off. With a limit of 1000: 1200 turns it on, 900
        /// leaves it on, and 700 turns it off, notifying once at each switch.
        /// </summary>
        public bool CheckLimit(int pendingMessageBytes)
        {
            bool notify = false;

            if (pendingMessageBytes > this.PickupBytes)
            {
                notify = !this.Active;

                this.Active = true;
            }

            if (pendingMessageBytes < this.DropoutBytes)
            {
                notify = this.Active;

                this.Active = false;
            }

            if (notify)
                this.ActiveChanged?.Invoke(this, new EventArgs());

            return !this.Active;
        }
    }
}
