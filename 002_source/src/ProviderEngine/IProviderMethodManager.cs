/*
 * Takes an array of provider locations through Load and answers lookups by Guid for a provider
 * method's MethodInfo, return type and type hints, as well as listing every known Guid.
 */
namespace Framework.Interfaces.ProviderEngine
{
    using System;
    using System.Reflection;

    public interface IProviderMethodManager
    {
        void Load(string[] providerLocations);

        bool ContainsProviderMethod(Guid providerMethod);

        MethodInfo GetProviderMethod(Guid providerMethod);

        Type GetProviderMethodReturnType(Guid providerMethod);

        Type[] GetProviderMethodTypeHints(Guid providerMethod);

        Guid[] GetProviderMethodList();
    }
}
