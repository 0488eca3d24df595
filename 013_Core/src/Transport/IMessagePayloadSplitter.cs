using System.Collections.Generic;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Core.Transport
{
    /// <summary>
    /// A wrapper class around single payload, multiple data items, single timestamp
    /// messages for the cloud.
    /// </summary>
    /// <typeparam name="TMessage">Cloud message that packages a set of data items together.</typeparam>
    /// <typeparam name="TItem">Data item representing a single sample.</typeparam>
    public interface IMessagePayloadSplitter<TMessage, TItem> 
        where TMessage : CloudAgentMessage, new()
    {
        int ItemLimit { get; set; }
        /// <summary>
        /// The new() constraint lets an implementation create each outbound TMessage itself; the
        /// second overload also takes a correlation id and trigger action.
        /// </summary>
        IEnumerable<TMessage> Split(IEnumerable<TItem> payloadItems);
        IEnumerable<TMessage> Split(string correlationId, string triggerAction, IEnumerable<TItem> payloadItems);
    }
}
