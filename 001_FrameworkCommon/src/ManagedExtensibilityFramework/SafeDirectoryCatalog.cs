/*
 * Builds a MEF catalog from the assemblies in a configured directory and skips any that fail to
 * load. The constructor resolves the path and turns each file into its own assembly catalog. It
 * forces that catalog's parts to be read so load errors surface at that point, and adds only the
 * assemblies that succeed to an inner aggregate catalog. Failures are collected per file and
 * logged once per path through a shared tracker. Export lookups and enumeration pass straight to
 * the inner catalog, which is disposed with this one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using Framework.Common.ClientServices;
using Framework.Common.Configuration;
using Framework.Common.Factory;
using Framework.Interfaces.Diagnostic;

namespace Framework.Common.ManagedExtensibilityFramework
{
	[SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
	public class SafeDirectoryCatalog : ComposablePartCatalog
	{

		/// <summary>
		/// Static, so every instance shares it; LogCompositionError asks it whether this Path is
		/// new before logging anything.
		/// </summary>
		private static readonly LogMessageTracker Tracker = new LogMessageTracker();

		public string Path { get; private set; }

		/// <summary>
		/// Both counters feed only the log summary, e.g. 5 files scanned with 2 failures gives
		/// "Scanned 5 assemblies; successfully loaded 3; encountered 2 issues."
		/// </summary>
		private int _assemblyCount;
		private int _loadedAssemblyCount;

		private readonly AggregateCatalog _loadableAssembliesCatalog;

		private ILogger _logger;
		/// <summary>
		/// Resolved from ObjectFactory on first use when the constructor was given no logger.
		/// </summary>
		private ILogger Logger
		{
			get { return _logger ?? (_logger = ObjectFactory.Resolve<ILogger>()); }
		}

		public SafeDirectoryCatalog(string path)
			: this(path, null)
		{

		}

		public SafeDirectoryCatalog(string path, ILogger logger)
		{
			_logger = logger;
			Path = path;
			_loadableAssembliesCatalog = new AggregateCatalog();

			// Runs in the constructor, so the catalog is fully populated before any GetExports or
			// enumeration call.
			ComposeLoadableAssembliesCatalog();
		}

		[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
		private void ComposeLoadableAssembliesCatalog()
		{
			// The directory catalog is used only for its list of files and is disposed after the
			// loop; the per-file assembly catalogs are separate objects and stay in the aggregate.
			using (DirectoryCatalog subCatalog = new DirectoryCatalog(AssemblyConfiguration.GetAssemblyLocatedPath(Path)))
			{
				Dictionary<string, Exception> collectedExceptions = new Dictionary<string, Exception>();

				//loop through your files
				foreach (string file in subCatalog.LoadedFiles)
				{
					_assemblyCount++;

					//try to create assembly catalog
					try
					{
						// Each file gets its own catalog so one bad assembly cannot drop the
						// others; exception types other than the four caught below propagate out
						// of the constructor.
						AssemblyCatalog assemblyCat = new AssemblyCatalog(file);

						//enumerate exports to ensure exceptions are caught
						assemblyCat.Parts.ToArray();

						//if successful and no exceptions then add it to our root container
						_loadableAssembliesCatalog.Catalogs.Add(assemblyCat);
						_loadedAssemblyCount++;
					}
					catch (System.IO.FileLoadException ex)
					{
						collectedExceptions.Add(file, ex);
					}
					catch (System.Reflection.ReflectionTypeLoadException ex)
					{
						// The loader exceptions carry the per-type reasons, so they are kept
						// alongside the outer exception in one aggregate.
						List<Exception> exceptions = new List<Exception> { ex };
						exceptions.AddRange(ex.LoaderExceptions);

						AggregateException allExceptions = new AggregateException(exceptions.ToArray());
						collectedExceptions.Add(file, allExceptions);
					}
					catch (BadImageFormatException ex)
					{
						collectedExceptions.Add(file, ex);
					}
					catch (System.IO.FileNotFoundException ex)
					{
						collectedExceptions.Add(file, ex);
					}
				}
				LogCompositionError(collectedExceptions);
			}
		}

		private void LogCompositionError(Dictionary<string, Exception> collectedExceptions)
		{
			// Nothing is logged when every file loaded.
			if (collectedExceptions == null || collectedExceptions.Count < 1)
				return;
			//Don't log too many messages.
			if (!Tracker.IsNewMessage(Path))
				return;
			string message = string.Format("Scanned {0} assemblies; successfully loaded {1}; encountered {2} issues.", _assemblyCount, _loadedAssemblyCount, collectedExceptions.Count);
			StringBuilder messageBuilder = new StringBuilder();
			foreach (string fileDirectory in collectedExceptions.Keys)
			{
				messageBuilder.AppendFormat("\n\nAssembly '{0}' had exception {1}", fileDirectory, collectedExceptions[fileDirectory]);
			}
			// The summary becomes the log message, while the per-file detail travels as the
			// entry's extended information.
			AggregateException e = new AggregateException(messageBuilder.ToString(), collectedExceptions.Values);
			LogEntry entry = LogEntry.Create("Managed Extensibility", null, LogPriority.Error, message);
			entry.ExtendedInformation = e;
			Logger.Log(entry);
		}



		public override IEnumerable<Tuple<ComposablePartDefinition, ExportDefinition>> GetExports(ImportDefinition definition)
		{
			return _loadableAssembliesCatalog.GetExports(definition);
		}

		public override IEnumerator<ComposablePartDefinition> GetEnumerator()
		{
			return _loadableAssembliesCatalog.GetEnumerator();
		}

		/// <summary>
		/// The inner aggregate owns the assembly catalogs, so disposing it releases them too.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_loadableAssembliesCatalog.Dispose();
			}

			base.Dispose(disposing);
		}
	}
}
