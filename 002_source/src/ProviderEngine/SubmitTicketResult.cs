/*
 * Lists the outcomes of a ticket submission, numbered implicitly from Accepted as zero.
 */
namespace Framework.Interfaces.ProviderEngine
{
    public enum SubmitTicketResult
    {
        Accepted, 
        Busy, 
        ProviderUnsupported, 
        PayloadNotRecognized, 
        HostException, 
        InvalidSubmission
    }
}
