using System;
using System.Collections.Generic;

namespace ValreNex.Messaging
{
    /// <summary>
    /// Command line options: "-name" or "/name", each with the value that follows it unless that is another option.
    /// </summary>
    public class Arguments
    {
        private readonly Dictionary<string, string> _options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public Arguments(string[] args)
        {
            string option = null;
            foreach (string arg in args ?? new string[0])
            {
                // Any argument starting with - or / opens a new option, so a negative number can
                // never be a value.
                if (arg.StartsWith("-", StringComparison.Ordinal) || arg.StartsWith("/", StringComparison.Ordinal))
                {
                    option = arg.Substring(1);
                    // A null entry makes Exists true for a bare flag, and repeating an option
                    // clears its earlier value.
                    _options[option] = null;
                }
                else if (option != null && _options[option] == null)
                {
                    // Only the first value after an option is kept; any further plain arguments
                    // are ignored.
                    _options[option] = arg;
                }
            }
        }

        public bool Exists(string name)
        {
            return _options.ContainsKey(name);
        }

        /// <summary>
        /// Gets the value of an option, or null when it has none.
        /// </summary>
        public string this[string name] => _options.TryGetValue(name, out string value) ? value : null;
    }
}
