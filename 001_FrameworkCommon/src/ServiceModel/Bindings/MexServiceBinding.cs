/*
 * Base for metadata-exchange bindings. A subclass supplies the binding, and GetBinding creates it
 * on first use, rejects null, applies the inherited timeouts and caches the result.
 */
#region Using Directives

using System;
using System.ServiceModel.Channels;

#endregion Using Directives

namespace Framework.Common.ServiceModel.Bindings
{
    public abstract class MexServiceBinding : BindingSettings
    {
        #region Fields

        private Binding _binding;

        #endregion Fields

        #region Constructors

        #endregion Constructors

        #region Properties

        /// <summary>
        /// False unless a subclass sets it. MexEndpointConfigurator uses it to decide whether to
        /// publish metadata over HTTP GET.
        /// </summary>
        public bool IsHttp { get; protected set; }

        #endregion Properties

        #region Implementation of ISpecificBinding

        protected abstract Binding GetSpecificBinding();

        #endregion Implementation of ISpecificBinding

        #region Implementation of IMexBinding

        public Binding GetBinding()
        {
            // Later calls return the cached instance, so timeout changes made after the first call
            // are not applied.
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

        #endregion Implementation of IMexBinding
    }
}
