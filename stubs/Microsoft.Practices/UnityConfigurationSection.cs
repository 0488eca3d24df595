// Stand-in for Microsoft.Practices.Unity.Configuration: a "unity" configuration section whose
// <container> elements hold <register type="..." mapTo="..." [name="..."]> registrations, each with an
// optional <lifetime type="singleton|perthread|transient" />; Configure applies them to a Unity container.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Unity;
using Unity.Lifetime;

namespace Microsoft.Practices.Unity.Configuration
{
    public class UnityConfigurationSection : ConfigurationSection
    {
        private readonly List<XElement> _containers = new List<XElement>();

        protected override bool OnDeserializeUnrecognizedElement(string elementName, XmlReader reader)
        {
            if (elementName != "container")
            {
                return false;
            }
            _containers.Add((XElement)XNode.ReadFrom(reader));
            return true;
        }

        public void Configure(IUnityContainer container)
        {
            foreach (XElement register in _containers.Elements("register"))
            {
                Type from = Type.GetType(Required(register, "type"), true);
                Type to = register.Attribute("mapTo") == null ? from : Type.GetType(Required(register, "mapTo"), true);
                if (!from.IsAssignableFrom(to))
                {
                    throw new ArgumentException(string.Format("{0} is not assignable to {1}.", to, from));
                }
                string lifetime = (string)register.Elements("lifetime").Select(l => l.Attribute("type")).FirstOrDefault() ?? "transient";
                container.RegisterType(from, to, (string)register.Attribute("name"), CreateLifetime(lifetime));
            }
        }

        private static string Required(XElement element, string attribute)
        {
            var value = (string)element.Attribute(attribute);
            if (string.IsNullOrEmpty(value))
            {
                throw new ConfigurationErrorsException(string.Format("The {0} element needs a {1} attribute.", element.Name, attribute));
            }
            return value;
        }

        private static ITypeLifetimeManager CreateLifetime(string lifetime)
        {
            switch (lifetime.ToLowerInvariant())
            {
                case "singleton":
                    return new ContainerControlledLifetimeManager();
                case "perthread":
                    return new PerThreadLifetimeManager();
                case "transient":
                    return new TransientLifetimeManager();
                default:
                    throw new ConfigurationErrorsException("Unknown lifetime '" + lifetime + "'.");
            }
        }
    }
}
