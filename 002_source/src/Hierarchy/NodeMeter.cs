namespace Framework.Interfaces.Hierarchy
{
    using System;
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;
    using Framework.Interfaces.NodeStore;

    /// <summary>
    /// Represents a "meter"; a node with some set of nodes representing devices, along
    /// with the voltage and current, and the effective time and weight, at which they
    /// are associated with this meter.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://application-modules.com/power/services/2012/01/Hierarchy", Name = "NodeMeter")]
    public class NodeMeter
    {
        #region Fields
        private Collection<NodeDevice> _nodeDevices;
        #endregion

        /// <summary>
        /// Gets or sets the <see cref="Node"/> that represents this meter.
        /// </summary>
        [DataMember(Name = "Node", Order = 0)]
        public Node Node { get; set; }

        /// <summary>
        /// Gets or sets the child nodes that represent devices metered by this instance.
        /// </summary>
        [DataMember(Name = "NodeDevices", Order = 0)]
        public Collection<NodeDevice> NodeDevices 
        {
            get
            {
                // Created on first access, so the getter never returns null. No constructor runs
                // during data contract deserialization, so the field may still be null at that
                // point.
                return _nodeDevices ?? (_nodeDevices = new Collection<NodeDevice>());
            }
        }
    }
}
