using System;
using System.Linq;
using AgentWrapper;

namespace DraveDex.Cloud.Agent.Dsp.Adapter
{
    /// <summary>
    /// Event argument for connection requested from the 
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class ConnectionStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionStatusEventArgs"/> class.
        /// </summary>
        /// <param name="state">The state.</param>
        /// <param name="reason">The reason.</param>
        public ConnectionStatusEventArgs(IotHubAgentConnectionState state, IotHubAgentConnectionReason reason)
        {
            // The native connection callback fills both values. IsConnected depends on State
            // alone, so a connected state still reports connected whatever Reason holds.
            State = state;
            Reason = reason;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is connected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is connected; otherwise, <c>false</c>.
        /// </value>
        public Boolean IsConnected => State == IotHubAgentConnectionState.IOTHUBAGENT_CONNECTED;

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public IotHubAgentConnectionState State { get; }

        /// <summary>
        /// Gets the reason.
        /// </summary>
        /// <value>
        /// The reason.
        /// </value>
        public IotHubAgentConnectionReason Reason { get; }
    }
}
