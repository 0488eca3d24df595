/*
 * A name and value pair copied to or from a native property node.
 */
namespace AgentWrapper.WrapperModels
{
    public class AgentMessagePropertyModel
    {
        public string PropertyName { get; set; }
        public string Value { get; set; }
    }
}
