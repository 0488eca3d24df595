namespace Framework.Interfaces.ProviderEngine
{
    /// <summary>
    /// Values are implicit and start at 0, so Unknown is the default value and inserting a member
    /// renumbers every member after it; add new states at the end.
    /// </summary>
    public enum RequestState
    {
        Unknown, // something wrong
        Initial, // beginning state. typically not a state that request is in when asked for status
        Pending, // request is accepted, request state not yet persisted
        PendingCanceled, // request has been canceled befor it can run
        InProgress, // request is being processed
        InProgressCanceled, // request is in progress, request state persisted and can be shown to user, it has been canceled
        Completed, // request has been completed
        Failed, // request has failed (this may be a spectrum of things, like host exception, or provider fault)
        Removable, // request is either completed, removed, or failed, and is ready to be removed from the request store
        ServerBusy, // the server is too busy to accept the request
        ImmediateResult, // the result came back with the submission
        InvalidParameters, // the request parameters were rejected
        ServerError // the server failed to process the request
    }
}
