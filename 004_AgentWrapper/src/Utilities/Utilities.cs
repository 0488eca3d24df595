/*
 * Three proxy timing choices; ProxySet's zero default is NONE.
 */
namespace AgentWrapper.Utilities
{
    using System.Diagnostics.CodeAnalysis;

    using AgentStructs;

    public enum ProxySet
    {
        NONE,
        BEFORE_BOOTSTRAP,
        BEFORE_START,
    }
}
