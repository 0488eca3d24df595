using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using DraveDex.Cloud.Agent.Dsp.Adapter;
using DraveDex.Cloud.Core;

namespace DraveDex.Cloud.Agent.Dsp
{
    /// <summary>
    /// Wraps IOTHub agent operations so they can only execute on a separate thread and ensures that we don't
    /// hang the caller in a task operation (e.g. block caller for ever)
    /// </summary>
    public class IotAgentThreadGuard
    {
        /// <summary>
        /// The log target
        /// </summary>
        private const String LOG_TARGET = "DSP Client";

        /// <summary>
        /// The timeout after which we will consider the requested operation as timed-out
        /// </summary>
        private readonly TimeSpan _timeout;

        /// <summary>
        /// Initializes a new instance of the <see cref="IotAgentThreadGuard"/> class.
        /// </summary>
        /// <param name="timeout">if set to non-zero value, time to wait for operations
        /// to complete. </param>
        public IotAgentThreadGuard(TimeSpan timeout)
        {
            // The value goes straight to Thread.Join. TimeSpan.Zero makes Join return at once, so
            // an unfinished action is reported as timed out. Timeout.InfiniteTimeSpan waits
            // forever, and any other negative value makes Join throw.
            _timeout = timeout;
        }

        /// <summary>
        /// Gets the last action, which is likely the last operation to have finished..
        /// </summary>
        /// <value>
        /// The last action name.
        /// </value>
        public String LastAction { get; private set; }

        /// <summary>
        /// Gets a value indicating whether last action was completed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if last action is complete; otherwise, <c>false</c>.
        /// </value>
        public Boolean ActionComplete { get; private set; }

        /// <summary>
        /// Gets a value indicating whether last action was timed-out.
        /// </summary>
        /// <value>
        ///   <c>true</c> if last action is timed-out; otherwise, <c>false</c>.
        /// </value>
        public Boolean ActionTimeout { get; private set; }

        /// <summary>
        /// Gets the last action exception. If not null, action did not complete successfully.
        /// </summary>
        /// <value>
        /// The  last action's exception.
        /// </value>
        public Exception Error { get; private set; }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed")]
        public Boolean Stop()
        {
            // Stop gets a zero wait of its own. The guard's timeout is what bounds how long the
            // caller blocks.
            return AgentActionGuard("Stop", () => IotAgentAdapter.Stop(TimeSpan.Zero));
        }

        /// <summary>
        /// Starts the agent. This will initialize the agent first if needed.
        /// </summary>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed")]
        public Boolean Start()
        {
            // The method group is passed as the Action, and it runs on the worker thread, not the
            // caller's.
            return AgentActionGuard("Start", IotAgentAdapter.Start);
        }

        /// <summary>
        /// Resets guard state to be able to track a new action.
        /// </summary>
        /// <param name="name">The name.</param>
        private void ResetState(String name)
        {
            LastAction = name;
            ActionComplete = false;
            ActionTimeout = false;
            Error = null;
        }

        /// <summary>
        /// Agent action guard that Invokes caller's action on a background thread and 
        /// waits for its completion or timeout if required.
        /// </summary>
        /// <param name="name">The name of the action.</param>
        /// <param name="action">The action.</param>
        /// <returns><c>true</c> if operation finished without timing out, <c>false</c> otherwise.</returns>
        private Boolean AgentActionGuard(String name, Action action)
        {
            // State is reset before the worker starts so the properties describe only this action,
            // even if it times out.
            ResetState(name);
            Boolean success = true;

            Exception actionException = null;
            //Run the agent action in a background thread
            Thread backgroundWorker = new Thread(() =>
            {
                // Trim removes the trailing space when name is empty. The name makes the worker
                // identifiable in thread lists.
                Thread.CurrentThread.Name = String.Format("Agent Thread Guard {0}", name).Trim();
                actionException = AgentSafeActionWrapper(action);
            }) { IsBackground = true };

            // The worker is a background thread, so a hung agent call does not keep the process
            // alive at exit.
            backgroundWorker.Start();

            // Join returning false does not stop the worker; it keeps running and the caller
            // simply stops waiting.
            if (!backgroundWorker.Join(_timeout))
            {
                ActionTimeout = true;
                CloudLog.WriteWarning(LOG_TARGET,
                    String.Format("Cloud agent {0} operation did not complete in a timely manner.", name));
                success = false;
            }

            // actionException is read once, right after Join. An exception the worker raises after
            // a timeout is not reported here.
            if (actionException != null)
            {
                Error = actionException;
                CloudLog.WriteWarning(LOG_TARGET,
                    String.Format("Could not perform cloud agent {0} operation: {1}",
                        name,
                        actionException.Message), actionException);
                success = false;
            }

            // ActionComplete is true only when the action neither timed out nor threw.
            ActionComplete = success;
            return success;
        }

        /// <summary>
        /// Wrapper around agent actions that acts as a safety net. It swallows all sorts of exceptions
        /// and returns them to the caller instead of crashing the entropy host process.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns>Exception if it occurs, null otherwise</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static Exception AgentSafeActionWrapper(Action action)
        {
            // Exceptions are returned instead of thrown because an unhandled exception on this
            // worker thread would end the whole process.
            try
            {
                // A null action does nothing and counts as success.
                if (action != null)
                {
                    action();
                }
            }
            catch (ThreadAbortException)
            {
                // abandon thread - might be legitimate shutdown
                // thread will likely terminate naturally soon - or hang the process if it won't.
            }
            catch (Exception e)
            {
                return e;
            }

            return null;
        }
    }
}
