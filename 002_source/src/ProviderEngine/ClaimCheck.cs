/*
 * Message contract whose body carries one request token string.
 */
using System.ServiceModel;

namespace Framework.Interfaces.ProviderEngine
{
    [MessageContract]
    public class ClaimCheck
    {
        [MessageBodyMember]
        public string RequestToken { get; set; }
    }
}
