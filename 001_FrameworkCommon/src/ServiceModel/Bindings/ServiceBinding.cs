/*
 * Generic base for a service's main-endpoint binding of type TBinding. GetBinding creates the
 * binding once through GetSpecificBinding, rejects null, and runs ApplyBindingSettings. That
 * applies timeouts and HTTP quotas from the base classes, then ApplyBindingSpecificSettings, then
 * ApplyAuthenticationSettings, and the result is cached for all later calls. GetHostSetting lets
 * subclasses read typed values from the ServiceHostEnvironment configuration registered in the
 * current AppDomain.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

using Framework.Common.Exceptions;

namespace Framework.Common.ServiceModel.Bindings
{
    public abstract class ServiceBinding<TBinding> : HttpBindingSettings, IServiceBinding where TBinding : Binding
    {
        private TBinding _binding;

        /// <summary>
        /// Read only while the binding is first built and by AddBehaviors, so changing it after the
        /// first GetBinding call does not change the cached binding's security.
        /// </summary>
        public bool UseAuthentication { get; set; }

        protected ServiceBinding(bool useAuthentication)
        {
            UseAuthentication = useAuthentication;
        }

        #region Implementation of IServiceBinding

        public Binding GetBinding()
        {
            if (_binding == null)
            {
                _binding = GetSpecificBinding();
                if (_binding == null)
                {
                    throw new InvalidOperationException(@"A non-null binding is required.");
                }

                ApplyBindingSettings(_binding);
            }

            return _binding;
        }

        public virtual void AddBehaviors(ServiceEndpoint serviceEndpoint)
        {  
        }

        #endregion Implementation of IServiceBinding

        #region Implementation of IBinding

        protected override void ApplyBindingSettings(Binding binding)
        {
            base.ApplyBindingSettings(binding);
            ApplyBindingSpecificSettings(binding as TBinding);
            // When GetBinding makes this call, _binding already holds the same object that was
            // passed in, so both steps act on one binding.
            ApplyAuthenticationSettings(_binding);
        }

        #endregion Implementation of IBinding

        protected virtual void ApplyBindingSpecificSettings(TBinding binding)
        {            
        }

        protected abstract TBinding GetSpecificBinding();
        protected abstract void ApplyAuthenticationSettings(TBinding binding);

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        protected TValue GetHostSetting<TValue>(string settingName, TValue defaultValue)
        {
            // Falls back to defaultValue when no environment is registered, the key is absent, or
            // the conversion throws. For example, "30" with TValue int gives 30, while "abc" gives
            // defaultValue.
            TValue hostSetting = defaultValue;
            ServiceHostEnvironment serviceHostEnvironment;
            if (ServiceHostEnvironment.TryGetInstance(out serviceHostEnvironment))
            {
                var settingString = serviceHostEnvironment.HostConfiguration[settingName];
                if (settingString != null)
                {
                    try
                    {
                        hostSetting = (TValue)Convert.ChangeType(settingString, typeof (TValue));
                    }
                    catch(Exception)
                    {
                    }
                }
            }

            return hostSetting;
        }
    }
}
