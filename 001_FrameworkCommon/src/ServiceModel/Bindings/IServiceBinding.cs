using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace Framework.Common.ServiceModel.Bindings
{
    /// <summary>
    /// Interface to be implemented by service bindings to control service endpoints.
    /// </summary>
    public interface IServiceBinding
    {
        /// <summary>
        /// Returns the binding for the implemented service endpoints.
        /// </summary>
        /// <returns>The binding</returns>
        Binding GetBinding();

        /// <summary>
        /// Adds behaviors to the service endpoint.
        /// </summary>
        /// <param name="serviceEndpoint">The service endpoint to add the behaviors to.</param>
        void AddBehaviors(ServiceEndpoint serviceEndpoint);
    }
}
