// Stand-in for the maker's Modules.ProviderBase library: the base class of the provider engine's providers. The engine
// creates one instance of every non-abstract subclass it finds and registers its [ProviderMethod] methods by GUID.
namespace Modules.ProviderBase
{
    public abstract class ProviderCommonBase
    {
    }
}
