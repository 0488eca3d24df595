// Stand-in for the reporting platform's access to the product's application module services (teams, data source map, ...):
// each service is the one the framework's object factory resolves (Framework.Common.Factory.ObjectFactory), as the
// program's configuration or the test registers it.
using System;
using Framework.Common.Factory;

namespace ValreNex.Reporting.View.Platform
{
    public sealed class AppModsService : IDisposable
    {
        public T Get<T>() => ObjectFactory.Resolve<T>();

        public void Dispose()
        {
        }
    }
}
