/*
 * Names a queue by a component and a host, written as the text "component@host". GetPath turns
 * that pair into a queue path for a given QueueType through MessageHelper.BuildQueuePath. An
 * identity can be built empty, from the joined text, from the two parts, or as a copy. It stays
 * mutable until MakeReadOnly locks it, after which both setters throw. Equality and hashing use
 * only the host and the component.
 */
#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace ValreNex.Messaging
{
    /// <summary>
    /// Used to uniquely identify a queue.
    /// </summary>
    [Serializable]
    public class QueueIdentity
    {
        private const Char IDENTITY_DELIMITER = '@';

        private String _queueHost = string.Empty;
        private String _component = string.Empty;

        public QueueIdentity()
        { }

        public QueueIdentity(string identity)
        {
            // Rejects any text that ParseIdentity cannot split into exactly two non-blank parts.
            if (!ParseIdentity(identity))
            {
                throw new ArgumentException(string.Format("Could not parse identity string: {0}.", identity), "identity");
            }
        }

        public QueueIdentity(string component, string queueHost)
        {
            if (string.IsNullOrWhiteSpace(component))
                throw new ArgumentNullException("component");
            if (string.IsNullOrWhiteSpace(queueHost))
                throw new ArgumentNullException("queueHost");

            this.Component = component;
            this.QueueHost = queueHost;
        }

        public QueueIdentity(QueueIdentity identity)
        {
            // Only the host and component are copied, so a copy of a read-only identity is
            // writable again.
            if (identity == null)
                throw new ArgumentNullException("identity");

            this.QueueHost = identity.QueueHost;
            this.Component = identity.Component;
        }

        public String QueueHost
        {
            get
            {
                return _queueHost;
            }
            set
            {
                if (this.IsReadOnly)
                {
                    throw new InvalidOperationException("Identity is read only.");
                }
                _queueHost = value;
            }
        }

        public String Component
        {
            get
            {
                return _component;
            }
            set
            {
                if (this.IsReadOnly)
                {
                    throw new InvalidOperationException("Identity is read only.");
                }
                _component = value;
            }
        }

        public String Identity
        {
            get
            {
                // For component "Router" and host "srv1" this yields "Router@srv1".
                string id = string.Format("{0}{1}{2}", Component, IDENTITY_DELIMITER, QueueHost);
                return id;
            }
        }

        public Boolean IsValid
        {
            get
            {
                // Both parts must be non-empty. Only the length is checked, so whitespace counts
                // as content here.
                bool valid = (Component.Length > 0 && QueueHost.Length > 0);
                return valid;
            }
        }

        public Boolean IsReadOnly
        {
            get;
            private set;
        }

        public String GetPath(QueueType type)
        {
            string path;

            // Throws InvalidOperationException, naming both parts, unless IsValid holds; the
            // layout of the path itself comes from MessageHelper.BuildQueuePath.
            if (this.IsValid)
            {
                path = (MessageHelper.BuildQueuePath(this.QueueHost, this.Component, type));
            }
            else
            {
                string msg = string.Format("Incomplete queue identity; some elements are empty: Component = '{0}', Queue Host = '{1}'", Component, QueueHost);
                throw new InvalidOperationException(msg);
            }
            return path;
        }

        public string GetDisplayText()
        {
            string text = string.Format("Identity: {0}" +
                                        "\nHost:       {1}" +
                                        "\nComponent:  {2}", Identity, QueueHost, Component);
            return text;
        }


        public QueueIdentity MakeReadOnly()
        {
            // Only a valid identity can be locked. Returning this allows chaining, and nothing
            // sets IsReadOnly back to false.
            if (!IsValid)
            {
                throw new InvalidOperationException("Cannot make invalid identity read only.");
            }
            IsReadOnly = true;
            return this;
        }


        /// <summary>
        /// Gets the identity of a component on this machine: the host is the LocalQueueHost setting, else the machine name.
        /// </summary>
        public static QueueIdentity GetLocalQueueIdentity(string component)
        {
            // The object initializer runs the property setters on a new, writable instance, so the
            // read-only check cannot fail here.
            return new QueueIdentity()
            {
                QueueHost = System.Configuration.ConfigurationManager.AppSettings["LocalQueueHost"] ?? Dns.GetHostName(),
                Component = component
            };
        }


        public override String ToString()
        {
            return string.Format("Queue: {0}", this.Identity);
        }

        private bool ParseIdentity(string identity)
        {
            // Example: "Router@srv1" gives two parts and is accepted. "Router@srv1@x" gives three
            // parts and "@srv1" has a blank part, so both return false before either field is
            // changed.
            string[] parts = identity.Split(IDENTITY_DELIMITER);
            if (parts.Length != 2 || parts.Any(string.IsNullOrWhiteSpace))
            {
                return false;
            }
            Component = parts[0];
            QueueHost = parts[1];
            return true;
        }

        /// <summary>
        /// Determines whether two identities are equal.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the specified object is equal to the current object; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(Object obj)
        {
            bool result = false;

            QueueIdentity other = obj as QueueIdentity;
            if (other != null)
            {
                // Uses string equality, which is ordinal and case-sensitive; IsReadOnly plays no
                // part.
                result = this.QueueHost == other.QueueHost && this.Component == other.Component;
            }

            return result;
        }

        /// <summary>
        /// Get hash code for this type.
        /// </summary>
        /// <returns>Hash code.</returns>
        public override int GetHashCode()
        {
            // Built from the same two fields that Equals compares, so equal identities always hash
            // alike.
            return QueueHost.GetHashCode() ^ Component.GetHashCode();
        }
    }
}
