/*
 * Converts between a managed message model and the native AgentMessage struct. ToAgentMessage
 * copies the payload and properties into unmanaged memory, passes the struct to a caller-supplied
 * action, then frees all of it in a finally block, so the struct is valid only during that action.
 * Properties become a singly linked list of AgentMessagePropertyNode built recursively.
 * FromAgentMessage goes the other way, copying the payload and walking the property list without
 * freeing any native memory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using AgentWrapper.AgentStructs;

namespace AgentWrapper.WrapperModels
{
    public class AgentMessageModel
    {
        public AgentMessageModel()
        {
            Properties = new List<AgentMessagePropertyModel>();
        }

        public string Id { get; set; }

        public byte[] Payload { get; set; }

        public ICollection<AgentMessagePropertyModel> Properties { get; set; }

        /// <summary>
        /// Memory is released even when messageAction throws; the action must not keep the payload
        /// or property pointers after it returns.
        /// </summary>
        public void ToAgentMessage(Action<AgentMessage> messageAction)
        {
            if (messageAction == null)
            {
                throw new ArgumentNullException("messageAction");
            }

            AgentMessage message = new AgentMessage();
            message.id = new AgentMessageId() { Id = this.Id };
            // A null Payload throws here, before any unmanaged memory is allocated.
            message.size = (uint)this.Payload.Length;

            try
            {
                message.payload = Marshal.AllocHGlobal((int)message.size);
                Marshal.Copy(this.Payload, 0, message.payload, (int)message.size);

                // With no properties, message.properties stays IntPtr.Zero, which the cleanup loop
                // treats as an empty list.
                if (this.Properties.Any())
                {
                    // Only the head node is allocated here; later nodes are allocated inside
                    // SerializeMessagePropertiesToPtr and chained through next.
                    message.properties = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AgentMessagePropertyNode)));
                    Marshal.StructureToPtr(this.SerializeMessagePropertiesToPtr(this.Properties, 0), message.properties, false);
                }

                messageAction(message);
            }
            finally
            {
                // Each node's next pointer is read before DestroyStructure frees its marshaled
                // strings and FreeHGlobal frees the node; for example, three properties give three
                // passes, ending when the third node's next is zero.
                IntPtr nodePtr = message.properties;
                while (nodePtr != IntPtr.Zero)
                {
                    IntPtr nextPtr = ((AgentMessagePropertyNode)Marshal.PtrToStructure(nodePtr, typeof(AgentMessagePropertyNode))).next;
                    Marshal.DestroyStructure(nodePtr, typeof(AgentMessagePropertyNode));
                    Marshal.FreeHGlobal(nodePtr);
                    nodePtr = nextPtr;
                }

                if (message.payload != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(message.payload);
                }
            }
        }

        /// <summary>
        /// Builds the node at index step and, if more items remain, allocates and fills the
        /// following node recursively; with two properties, step 0 allocates a block for step 1,
        /// whose next stays zero, and recursion depth equals the property count.
        /// </summary>
        AgentMessagePropertyNode SerializeMessagePropertiesToPtr(ICollection<AgentMessagePropertyModel> nodes, int step)
        {
            var node = new AgentMessagePropertyNode() 
            { 
                property = nodes.ElementAt(step).PropertyName, 
                value = nodes.ElementAt(step).Value
            };

            if (nodes.Count > step + 1)
            {
                node.next = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AgentMessagePropertyNode)));
                // fDeleteOld is false because the block was just allocated and holds nothing to
                // free.
                Marshal.StructureToPtr(this.SerializeMessagePropertiesToPtr(nodes, step + 1), node.next, false);
            }

            return node;
        }

        /// <summary>
        /// Returns null after logging if copying fails; the native memory referenced by m is left
        /// untouched.
        /// </summary>
        public static AgentMessageModel FromAgentMessage(AgentMessage m)
        {
            AgentMessageModel agentMessage = new AgentMessageModel();
            agentMessage.Id = m.id.Id;
            agentMessage.Payload = new byte[m.size];
            try
            {
                // Marshal.Copy throws on a zero payload pointer, which lands in the catch.
                Marshal.Copy(m.payload, agentMessage.Payload, 0, (int)m.size);

                DeserializeMessagePropertiesToStruct(m.properties, agentMessage.Properties);

                return agentMessage;
            }
            catch(Exception ex)
            {
                Trace.WriteLine(ex);
                agentMessage.Payload = new byte[0];
            }
            return null;
        }

        /// <summary>
        /// Appends each node's name and value in list order, recursing through next until a zero
        /// pointer; a zero starting pointer adds nothing.
        /// </summary>
        static void DeserializeMessagePropertiesToStruct(IntPtr nodePtr, ICollection<AgentMessagePropertyModel> output)
        {
            if (nodePtr == IntPtr.Zero)
            {
                return;
            }

            var current = (AgentMessagePropertyNode)Marshal.PtrToStructure(nodePtr, typeof(AgentMessagePropertyNode));
            output.Add(new AgentMessagePropertyModel()
                {
                    PropertyName = current.property,
                    Value = current.value
                });

            if (current.next != IntPtr.Zero)
            {
                DeserializeMessagePropertiesToStruct(current.next, output);
            }
        }
    }
}
