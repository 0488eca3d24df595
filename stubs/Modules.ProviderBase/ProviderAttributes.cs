// Stand-in for the maker's Modules.ProviderBase library: the attributes by which a provider class tells the provider
// engine which of its methods answer requests (by GUID), whether their results may be cached, and which types their
// parameters and results are serialized with.
using System;

namespace Modules.ProviderBase
{
    /// <summary>Marks a public method of a provider as the one answering requests for the provider GUID.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class ProviderMethodAttribute : Attribute
    {
        public ProviderMethodAttribute(string guid)
        {
            ProviderId = guid;
        }

        /// <summary>The provider's GUID, as written in the attribute.</summary>
        public string ProviderId { get; }
    }

    /// <summary>Whether the engine may answer a request for the method from its result cache.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class ProviderResultCacheAttribute : Attribute
    {
        public bool Enable { get; set; } = true;
    }

    /// <summary>A type (besides the method's parameter and return types) the method's request and result are serialized with.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    public sealed class ProviderMethodTypeHintAttribute : Attribute
    {
        public ProviderMethodTypeHintAttribute(Type typeHint)
        {
            TypeHint = typeHint;
        }

        public Type TypeHint { get; }
    }
}
