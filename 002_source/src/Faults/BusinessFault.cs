/*
 * Builds WCF typed fault exceptions whose detail is a BusinessFault, a fault payload made of a
 * code string and a reason string. The constructors set the code and reason, and the code defaults
 * to "BusinessFault" when none is given. The static factories each fix one category code and its
 * resource reason, then call CreateException. That method builds the payload and passes it, along
 * with the caller's message format and arguments, to Fault.CreateException, which produces the
 * exception to throw.
 */
namespace Framework.Interfaces.Faults
{
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using Framework.Interfaces.Properties;

    /// <summary>
    /// The DataContract name and namespace control how this fault is identified in serialized
    /// messages, so changing them changes what clients see.
    /// </summary>
    [DataContract(Namespace = @"http://services.example/power/services/2012/01/Faults", Name = "BusinessFault")]
    public class BusinessFault : Fault
    {
        public BusinessFault(string faultCode, string reason) : base(faultCode, reason) { }

        public BusinessFault(string reason): base("BusinessFault", reason) { }
        
        /// <summary>
        /// Uses the generic "BusinessFault" code and the reason text stored in the resource class.
        /// </summary>
        public BusinessFault()
            : base("BusinessFault", FrameworkInterfaceResources.BusinessFaultReason)
        {
        }

        /// <summary>
        /// The code and reason go into the payload, while messageFormat and messageArgs are handed
        /// unchanged to the base helper.
        /// </summary>
        public static FaultException<BusinessFault> CreateException(string faultCode, string reason, string messageFormat, params object[] messageArgs)
        {
            BusinessFault fault = new BusinessFault(faultCode, reason);
            return Fault.CreateException<BusinessFault>(fault, messageFormat, messageArgs);
        }

        /// <summary>
        /// This factory and the three below only choose a code string and a resource reason, so a
        /// new category follows the same pattern.
        /// </summary>
        public static FaultException<BusinessFault> CreateDataStorageException(string messageFormat, params object[] messageArgs)
        {
            return CreateException("DataStorageFault", FrameworkInterfaceResources.DataStorageFaultReason, messageFormat, messageArgs);
        }

        public static FaultException<BusinessFault> CreateInvalidArgumentsException(string messageFormat, params object[] messageArgs)
        {
            return CreateException("InvalidArgumentsFault", FrameworkInterfaceResources.InvalidArgumentsFaultReason, messageFormat, messageArgs);
        }

        public static FaultException<BusinessFault> CreateOperationNotSupportedException(string messageFormat, params object[] messageArgs)
        {
            return CreateException("OperationNotSupportedFault", FrameworkInterfaceResources.OperationNotSupportedReason, messageFormat, messageArgs);
        }

        public static FaultException<BusinessFault> CreateRequestNotAuthorizedException(string messageFormat, params object[] messageArgs)
        {
            return CreateException("RequestNotAuthorizedFault", FrameworkInterfaceResources.RequestNotAuthorizedFaultReason, messageFormat, messageArgs);
        }
    }
}
