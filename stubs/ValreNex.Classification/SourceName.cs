// Stand-in for the maker's ValreNex.Classification library: the name of a data source (a meter) inside a
// naming namespace, e.g. namespace "IONEnterprise" and name "Site.Meter", full name "IONEnterprise/Site.Meter".
using System;

namespace ValreNex.Classification
{
    public sealed class SourceName : IEquatable<SourceName>
    {
        /// <summary>Separates the namespace from the name in a full name.</summary>
        public const char Separator = '/';

        /// <summary>The source <paramref name="name"/> in the namespace <paramref name="namespaceName"/> (null or empty for none).</summary>
        public SourceName(string namespaceName, string name)
            : this(namespaceName, null, name)
        {
        }

        /// <summary>
        /// The source with its full name ("namespace/name") given; when <paramref name="namespaceName"/> is null the
        /// namespace is taken from the full name (the part before its last separator that precedes the name).
        /// </summary>
        public SourceName(string namespaceName, string fullName, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("A source name is required.", nameof(name));
            }

            Name = name;
            if (namespaceName == null && !string.IsNullOrEmpty(fullName))
            {
                string suffix = Separator + name;
                if (fullName.EndsWith(suffix, StringComparison.Ordinal) && fullName.Length > suffix.Length)
                {
                    namespaceName = fullName.Substring(0, fullName.Length - suffix.Length);
                }
                else if (!string.Equals(fullName, name, StringComparison.Ordinal))
                {
                    throw new ArgumentException(string.Format("The full name '{0}' does not end with the name '{1}'.", fullName, name), nameof(fullName));
                }
            }

            Namespace = namespaceName ?? string.Empty;
            FullName = Namespace.Length == 0 ? name : Namespace + Separator + name;
            if (fullName != null && namespaceName != null && !string.Equals(fullName, FullName, StringComparison.Ordinal))
            {
                throw new ArgumentException(string.Format("The full name '{0}' does not match '{1}'.", fullName, FullName), nameof(fullName));
            }
        }

        /// <summary>The naming namespace ("" when none).</summary>
        public string Namespace { get; }

        /// <summary>The source's own name, e.g. "Site.Meter".</summary>
        public string Name { get; }

        /// <summary>"namespace/name", or the name alone when there is no namespace.</summary>
        public string FullName { get; }

        public bool Equals(SourceName other)
        {
            return other != null && string.Equals(FullName, other.FullName, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SourceName);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(FullName);
        }

        public override string ToString()
        {
            return FullName;
        }
    }
}
