// Stand-in for Telerik's WinForms controls (not served by any registry): namespaces that the
// product's code names in `using` lines and takes nothing from. A namespace of an assembly exists
// only through a type in it, so each holds one empty internal class.
namespace Telerik.WinControls.Primitives { internal static class NamespaceMarker { } }
namespace Telerik.WinControls.Layouts { internal static class NamespaceMarker { } }
namespace Telerik.WinControls.Styles { internal static class NamespaceMarker { } }
namespace Telerik.WinControls.Elements { internal static class NamespaceMarker { } }
