// Stand-in for the maker's ValreNex.Utilities library: parses "-name [value]" command line arguments
// against the arguments a program declares, and prints the usage on a bad one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ValreNex.Utilities
{
    public class CommandLine
    {
        private readonly CommandLineArgument[] m_Arguments;

        public CommandLine(CommandLineArgument[] arguments)
        {
            m_Arguments = arguments;
        }

        public CommandLineArgument this[string name] =>
            m_Arguments.First(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>Reads the arguments; on a bad or unknown one, or a request for help, prints the usage and returns false.</summary>
        public bool ProcessArguments(string[] args, string applicationName, bool showUsageOnError)
        {
            for (int i = 0; i < args.Length; i++)
            {
                string error = null;
                string name = args[i].TrimStart('-', '/');
                var argument = m_Arguments.FirstOrDefault(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase));
                if (name == "?" || string.Equals(name, "help", StringComparison.OrdinalIgnoreCase))
                {
                    error = string.Empty;
                }
                else if (argument == null || name == args[i])
                {
                    error = string.Format(CultureInfo.InvariantCulture, "Unknown argument '{0}'.", args[i]);
                }
                else if (argument.Type.TakesValue && i + 1 >= args.Length)
                {
                    error = string.Format(CultureInfo.InvariantCulture, "Argument '{0}' needs a value.", args[i]);
                }
                else
                {
                    string value = argument.Type.TakesValue ? args[++i] : null;
                    object typed;
                    if (!argument.Type.TryParse(value, out typed))
                    {
                        error = string.Format(CultureInfo.InvariantCulture, "'{0}' is not a valid value for argument '{1}'.", value, args[i - 1]);
                    }
                    else
                    {
                        argument.Set(typed);
                    }
                }

                if (error != null)
                {
                    if (showUsageOnError)
                    {
                        if (error.Length > 0)
                        {
                            Console.WriteLine(error);
                        }
                        Console.WriteLine(GetUsage(applicationName));
                    }
                    return false;
                }
            }
            return true;
        }

        public string GetUsage(string applicationName)
        {
            var lines = new List<string> { applicationName, "Arguments:" };
            lines.AddRange(m_Arguments.Select(a => string.Format(CultureInfo.InvariantCulture, "  -{0}{1}\t{2}", a.Name, a.Type.ValueText, a.Description)));
            return string.Join(Environment.NewLine, lines);
        }
    }

    public class CommandLineArgument
    {
        public CommandLineArgument(string name, CommandLineArgumentType type, string description)
        {
            Name = name;
            Type = type;
            Description = description;
            TypedValue = type.DefaultValue;
        }

        public string Name { get; }
        public CommandLineArgumentType Type { get; }
        public string Description { get; }
        public bool Present { get; private set; }
        public object TypedValue { get; private set; }

        /// <summary>The value given, or the default one as text.</summary>
        public string Value => Convert.ToString(TypedValue, CultureInfo.InvariantCulture);

        internal void Set(object typedValue)
        {
            Present = true;
            TypedValue = typedValue;
        }
    }

    public abstract class CommandLineArgumentType
    {
        public abstract bool TakesValue { get; }
        public abstract object DefaultValue { get; }
        public virtual string ValueText => string.Empty;
        public abstract bool TryParse(string value, out object typedValue);
    }

    /// <summary>A switch: true when given.</summary>
    public class CommandLineArgumentTypeBoolean : CommandLineArgumentType
    {
        public override bool TakesValue => false;
        public override object DefaultValue => false;

        public override bool TryParse(string value, out object typedValue)
        {
            typedValue = true;
            return true;
        }
    }

    public class CommandLineArgumentTypeInteger : CommandLineArgumentType
    {
        private readonly int m_Default;

        public CommandLineArgumentTypeInteger(int defaultValue)
        {
            m_Default = defaultValue;
        }

        public override bool TakesValue => true;
        public override object DefaultValue => m_Default;
        public override string ValueText => " n";

        public override bool TryParse(string value, out object typedValue)
        {
            int result;
            bool ok = int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
            typedValue = result;
            return ok;
        }
    }

    /// <summary>One of a fixed set of values.</summary>
    public class CommandLineArgumentTypeOption : CommandLineArgumentType
    {
        private readonly string[] m_Options;
        private readonly string m_Default;

        public CommandLineArgumentTypeOption(string[] options, string defaultValue)
        {
            m_Options = options;
            m_Default = defaultValue;
        }

        public override bool TakesValue => true;
        public override object DefaultValue => m_Default;
        public override string ValueText => " " + string.Join("|", m_Options);

        public override bool TryParse(string value, out object typedValue)
        {
            typedValue = m_Options.FirstOrDefault(o => string.Equals(o, value, StringComparison.OrdinalIgnoreCase));
            return typedValue != null;
        }
    }
}
