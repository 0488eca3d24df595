// Stand-in for namespaces of the reporting platform that the view providers import (using) but call no type of; C# needs a
// type in a namespace for the import to bind, so each holds this internal marker and nothing else.
namespace ValreNex.Reporting.Argument { internal static class NamespaceMarker { } }
namespace ValreNex.Reporting.Data { internal static class NamespaceMarker { } }
namespace ValreNex.Reporting.Data.DataSetFilters.Definitions.Value { internal static class NamespaceMarker { } }
namespace ValreNex.Reporting.View.Argument { internal static class NamespaceMarker { } }
namespace ValreNex.Reporting.View.Common { internal static class NamespaceMarker { } }
namespace ValreNex.Reporting.View.Exceptions { internal static class NamespaceMarker { } }
namespace ValreNex.Reporting.View.Factory { internal static class NamespaceMarker { } }
namespace ValreNex.Framework.Common.ExtensionMethods { internal static class NamespaceMarker { } }
namespace ValreNex.Reporting.View.ArgumentParser { internal static class NamespaceMarker { } }
namespace ValreNex.Reporting.View.Platform.Factory { internal static class NamespaceMarker { } }
