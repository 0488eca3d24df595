// The report view providers (020) are plug-ins of the product's reporting platform, and that platform is not in this
// tree; this program does the platform's part for one view. It loads the [Export(typeof(IViewProvider))] classes of the
// provider assemblies beside it with MEF, picks the view named on its command line, checks a licensed view's feature
// with the licence manager (which refuses: a licensed view is reported as not licensed, as the platform does), hands
// the view the arguments given as name=value (the value as the platform serializes it: text, XML or JSON), and
// prints the view's messages and the rows of its table.
//
//   ReportingHost.exe                      lists the views
//   ReportingHost.exe <view> [name=value]  runs a view

using System;
using System.ComponentModel.Composition.Hosting;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using Licensing;
using ValreNex.Reporting.Common;
using ValreNex.Reporting.View;

namespace ReportingHost
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // the provider assemblies: those beside the program built on the platform's library
            var providerAssemblies = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll")
                .Select(file => Assembly.LoadFrom(file))
                .Where(assembly => assembly.GetReferencedAssemblies().Any(r => r.Name == "ValreNex.Reporting.Sdk"));
            using (var catalog = new AggregateCatalog(providerAssemblies.Select(assembly => new AssemblyCatalog(assembly))))
            using (var container = new CompositionContainer(catalog))
            {
                var views = container.GetExportedValues<IViewProvider>().OrderBy(v => v.Name).ToList();
                if (args.Length == 0)
                {
                    views.ForEach(v => Console.WriteLine($"{v.Name} ({string.Join(", ", v.GetArgumentNames() ?? new string[0])})"));
                    return 0;
                }

                var view = views.FirstOrDefault(v => string.Equals(v.Name, args[0], StringComparison.OrdinalIgnoreCase));
                if (view == null)
                {
                    Console.WriteLine($"No view is named {args[0]}.");
                    return 1;
                }

                if (view is ILicensableFeature licensed && !LicenseManagerFactory.Instance.IsFeatureActivated(licensed.FeatureId))
                {
                    Console.WriteLine($"{view.Name} is not licensed (feature {licensed.FeatureId}).");
                    return 2;
                }

                var arguments = new ArgumentEnvelopeCollection();
                foreach (var argument in args.Skip(1))
                {
                    int equals = argument.IndexOf('=');
                    string value = equals < 0 ? string.Empty : argument.Substring(equals + 1);
                    arguments.Add(new ArgumentEnvelope(equals < 0 ? argument : argument.Substring(0, equals), value, ArgumentTypeName(value)));
                }

                view.Message += (sender, message) => Console.WriteLine("Message: " + message);
                DataTable table;
                try
                {
                    table = view.GetData(arguments);
                }
                catch (Exception error)
                {
                    Console.WriteLine($"{view.Name} failed: {error}");
                    return 3;
                }

                Console.WriteLine($"{table.TableName}: {string.Join(" | ", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName))}");
                foreach (DataRow row in table.Rows)
                {
                    Console.WriteLine("  " + string.Join(" | ", row.ItemArray.Select(v => Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture))));
                }

                return 0;
            }
        }

        /// <summary>
        /// The name of the argument's type, as the platform hands it with the argument: the type an XML value was
        /// serialized from (its root element), String for plain text; JSON names no type.
        /// </summary>
        private static string ArgumentTypeName(string value)
        {
            string text = value.Trim();
            if (text.StartsWith("<", StringComparison.Ordinal))
                return System.Xml.Linq.XElement.Parse(text).Name.LocalName;
            return text.StartsWith("{", StringComparison.Ordinal) || text.StartsWith("[", StringComparison.Ordinal) ? null : "String";
        }
    }
}
