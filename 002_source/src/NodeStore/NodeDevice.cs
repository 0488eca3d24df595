using System;
using System.Collections.Generic;
using System.Globalization;
using Framework.Interfaces.Time;

namespace Framework.Interfaces.NodeStore
{
    /// <summary>
    /// Represents a 'logical' meter, which is made up of one or more meters.
    /// </summary>
    public class NodeDevice : IEquatable<NodeDevice>
    {
        /// <summary>
        /// Defaults to one, so a device added without an explicit weight counts in full towards its
        /// parent.
        /// </summary>
        private decimal _weight = decimal.One;

        /// <summary>
        /// Gets or sets the effective period for this device.
        /// </summary>
        public TimeInterval EffectiveInterval { get; set; }

        /// <summary>
        /// Gets or sets the device Id.
        /// </summary>
        public long DeviceId { get; set; }

        /// <summary>
        /// Gets or sets the weight of this device in the parent device.
        /// </summary>
        public decimal Weight
        {
            get
            {
                return _weight;
            }

            set
            {
                _weight = value;
            }
        }

        #region IEquatable<T> Members

        /// <summary>
        /// Determines whether the specified <see cref="NodeDevice"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The object to compare with the current object.</param>
        /// <returns>True if the specified object is equal to this instance, otherwise False.</returns>
        public bool Equals(NodeDevice other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Weight takes no part in equality. Two entries for the same device and interval that
            // differ only in weight are equal and hash alike.
            return EqualityComparer<TimeInterval>.Default.Equals(other.EffectiveInterval, EffectiveInterval) && other.DeviceId == DeviceId;
        }

        #endregion

        /// <summary>
        /// Determines whether the specified <see cref="Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>True if the specified object is equal to this instance, otherwise False.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // An exact type check, so an instance of a derived type never equals a NodeDevice
            // through this override.
            if (obj.GetType() != typeof(NodeDevice))
            {
                return false;
            }
            return Equals((NodeDevice)obj);
        }

        /// <summary>
        /// Gets the hash code for this instance.
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // Multiplication binds tighter than XOR, so this is (interval hash * 397) ^ id hash. A
            // null interval hashes as 0, matching Equals, which treats two null intervals as
            // equal.
            return (EffectiveInterval != null ? EffectiveInterval.GetHashCode() : 0) * 397 ^ DeviceId.GetHashCode();
        }

        /// <summary>
        /// Gets a key built from the device Id and the effective interval.
        /// </summary>
        /// <returns>Collection Key</returns>
        public override string ToString()
        {
            // Requires EffectiveInterval to be set. Ticks are taken in UTC, so the same instants
            // with different offsets give the same key. For example, device 42 gives
            // "Device42_<start ticks>_<end ticks>".
            return string.Format("Device{0}_{1}_{2}", DeviceId.ToString(CultureInfo.InvariantCulture), EffectiveInterval.Start.UtcTicks.ToString(CultureInfo.InvariantCulture),
                EffectiveInterval.End.UtcTicks.ToString(CultureInfo.InvariantCulture));
        }

    }
}
