// Stand-in for the report engine's proxy through which one view asks another view for its data: the view is the
// [Export(typeof(IViewProvider))] class of that name among the assemblies of the program's folder (found with MEF).
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Data;
using System.IO;
using System.Linq;

namespace ValreNex.Reporting.View.Platform
{
    public class ControllerProxy
    {
        /// <summary>The data of the view named <paramref name="viewName"/> for the arguments; <paramref name="requestId"/> names the request in the trace.</summary>
        public DataTable GetViewData(string requestId, string viewName, ArgumentEnvelopeCollection arguments)
        {
            System.Diagnostics.Trace.WriteLine($"[{requestId}] view data of {viewName}");
            using (var catalog = new AggregateCatalog())
            {
                foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory)
                    .Where(f => f.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)))
                {
                    try
                    {
                        var assemblyCatalog = new AssemblyCatalog(file);
                        assemblyCatalog.Parts.ToArray();
                        catalog.Catalogs.Add(assemblyCatalog);
                    }
                    catch (Exception e) when (e is BadImageFormatException || e is FileLoadException || e is FileNotFoundException || e is System.Reflection.ReflectionTypeLoadException || e is TypeLoadException)
                    {
                        // not a loadable assembly: no views in it
                    }
                }
                using (var container = new CompositionContainer(catalog))
                {
                    foreach (var export in container.GetExports<IViewProvider>())
                    {
                        IViewProvider view;
                        try
                        {
                            view = export.Value;
                        }
                        catch (CompositionException)
                        {
                            continue; // an exported class that cannot be made (e.g. abstract)
                        }
                        if (view.Name == viewName)
                        {
                            return view.GetData(arguments);
                        }
                    }
                }
            }
            throw new InvalidOperationException($"No view named '{viewName}' is exported by the assemblies of {AppDomain.CurrentDomain.BaseDirectory}.");
        }
    }
}
