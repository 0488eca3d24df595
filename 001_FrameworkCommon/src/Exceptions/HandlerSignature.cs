namespace Framework.Common.Exceptions
{
    using System;
    using System.ServiceModel;

    /// <summary>
    /// Delegate used by RegisterHandler() to define the format of a 
    /// method used to handle ModuleException exceptions.
    /// </summary>
    /// <param name="source">Originating fault detector entity name.</param>
    /// <param name="ex">New fault.</param>
    /// <returns>FaultException representing the fault.</returns>
    public delegate FaultException HandlerSignature(string source, Exception ex);
}
