/*
 * Holds the four WCF binding timeouts as whole seconds and copies them onto a Binding. Derived
 * settings classes extend ApplyBindingSettings and call this base first.
 */
#region Using Directives

using System;
using System.ServiceModel.Channels;

#endregion Using Directives

namespace Framework.Common.ServiceModel.Bindings
{
    public abstract class BindingSettings
    {
        #region Constructors

        #endregion Constructors

        #region Properties
        /// <summary>
        /// Each timeout defaults to 600 seconds, which TimeSpan.FromSeconds turns into 00:10:00.
        /// </summary>
        public int CloseTimeoutSeconds { get; set; } = 600;
        public int OpenTimeoutSeconds { get; set; } = 600;
        public int ReceiveTimeoutSeconds { get; set; } = 600;
        public int SendTimeoutSeconds { get; set; } = 600;
        #endregion Properties

        #region Methods

        protected virtual void ApplyBindingSettings(Binding binding)
        {
            if (binding == null)
            {
                // A null binding is skipped silently, and nothing is set.
                return;
            }

            binding.CloseTimeout = TimeSpan.FromSeconds(CloseTimeoutSeconds);
            binding.OpenTimeout = TimeSpan.FromSeconds(OpenTimeoutSeconds);
            binding.ReceiveTimeout = TimeSpan.FromSeconds(ReceiveTimeoutSeconds);
            binding.SendTimeout = TimeSpan.FromSeconds(SendTimeoutSeconds);
        }

        #endregion Methods
    }
}
