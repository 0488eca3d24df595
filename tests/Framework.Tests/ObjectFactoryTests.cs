/*
 * Tests the object factory, which maps interfaces to implementation classes for the whole process.
 * It also tests the test override registrar and the Unity configuration file loader. Because the
 * resolver is process-wide, every test class using it joins one non-parallel collection. Those
 * classes set ObjectFactory.Resolver back to null when done, which returns resolution to the
 * production mapping.
 */
namespace Framework.Tests
{
    using System.IO;
    using Framework.Common.Factory;
    using Framework.Common.Factory.Test;
    using Framework.Common.Time;
    using Framework.Interfaces.Help;
    using Framework.Interfaces.Time;
    using Unity;
    using Xunit;

    /// <summary>
    /// Every test class that touches ObjectFactory joins this collection by name, so xUnit runs
    /// them one at a time.
    /// </summary>
    [CollectionDefinition("Object factory", DisableParallelization = true)]
    public class ObjectFactoryCollection
    {
    }

    /// <summary>
    /// The object factory replaces its resolver for the whole process, so these tests run alone.
    /// </summary>
    [Collection("Object factory")]
    public class ObjectFactoryTests
    {
        /// <summary>
        /// A distinct subclass lets the test tell an overridden resolution apart from the
        /// production GroupingCalculator.
        /// </summary>
        private sealed class FixedCalculator : GroupingCalculator
        {
        }

        [Fact]
        public void Resolve_ReturnsTheClassMarkedAsProductionTarget_AndHonoursItsLifetime()
        {
            Assert.IsType<GroupingCalculator>(ObjectFactory.Resolve<IGroupingCalculator>());
            Assert.Equal(typeof(GroupingCalculator), ObjectFactory.GetResolvedType(typeof(IGroupingCalculator)));

            // WindowsTimeZones is a singleton built with its default constructor
            Assert.Same(ObjectFactory.Resolve<IWindowsTimeZones>(), ObjectFactory.Resolve<IWindowsTimeZones>());
            // GroupingCalculator, unlike the time zones, gets a new instance on each resolve.
            Assert.NotSame(ObjectFactory.Resolve<IGroupingCalculator>(), ObjectFactory.Resolve<IGroupingCalculator>());
        }

        [Fact]
        public void Resolve_OfAnUnregisteredInterface_RaisesResolutionFailedException()
        {
            // The exception's Target names the interface that could not be resolved.
            var error = Assert.Throws<Framework.Common.Factory.ResolutionFailedException>(() => ObjectFactory.Resolve<IHelp>());
            Assert.Equal(typeof(IHelp), error.Target);
        }

        [Fact]
        public void TestObjectRegistrar_OverridesTheTargetForItsCallerOnly()
        {
            try
            {
                TestObjectRegistrar.RegisterType<IGroupingCalculator, FixedCalculator>();
                TestObjectRegistrar.RegisterType<IDateRangeSimpleParser, Modules.Time.DateRangeSimpleParser>();
                Assert.IsType<FixedCalculator>(ObjectFactory.Resolve<IGroupingCalculator>());
                TestObjectRegistrar.Cleanup();
                // After Cleanup the test resolver still answers but holds no mapping. Resolution
                // therefore fails with TestObjectRegistrationException instead of falling back to
                // the production target.
                Assert.Throws<TestObjectRegistrationException>(() => ObjectFactory.Resolve<IGroupingCalculator>());
            }
            finally
            {
                // Resetting the resolver in finally keeps a failed assertion from leaving the
                // override in place for later tests.
                ObjectFactory.Resolver = null;
            }

            Assert.IsType<GroupingCalculator>(ObjectFactory.Resolve<IGroupingCalculator>());
        }

        [Fact]
        public void UnityConfigurationFileLoader_ConfiguresAContainerFromAConfigFile()
        {
            string file = Path.GetTempFileName();
            // The section entry declares the Unity configuration section type. The register
            // element maps the interface to GroupingCalculator with a singleton lifetime.
            File.WriteAllText(file,
                "<configuration><configSections><section name=\"unity\" type=\"Microsoft.Practices.Unity.Configuration.UnityConfigurationSection, Microsoft.Practices\" /></configSections>" +
                "<unity><container><register type=\"Framework.Interfaces.Time.IGroupingCalculator, Framework.Interfaces\" mapTo=\"Framework.Common.Time.GroupingCalculator, Framework.Common\">" +
                "<lifetime type=\"singleton\" /></register></container></unity></configuration>");
            using (var container = new UnityContainer())
            {
                new UnityConfigurationFileLoader(file).Configure(container);
                // Two resolves giving the same instance show that the file's singleton lifetime
                // was applied to the container.
                Assert.Same(container.Resolve<IGroupingCalculator>(), container.Resolve<IGroupingCalculator>());
            }

            File.WriteAllText(file, "<configuration><configSections><section name=\"unity\" type=\"Microsoft.Practices.Unity.Configuration.UnityConfigurationSection, Microsoft.Practices\" /></configSections>" +
                "<unity><container><register type=\"No.Such.Type, Nowhere\" /></container></unity></configuration>");
            using (var container = new UnityContainer())
            {
                // A type name that cannot be found surfaces from Configure as
                // ConfigurationFailedException.
                Assert.Throws<ConfigurationFailedException>(() => new UnityConfigurationFileLoader(file).Configure(container));
            }

            File.Delete(file);
        }
    }
}
