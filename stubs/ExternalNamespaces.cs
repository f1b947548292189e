// Stand-in: namespaces of the larger program's other libraries that the code names in a
// `using` line but takes nothing from. They only need to exist; a project that needs them
// links this file: <Compile Include="../stubs/ExternalNamespaces.cs" Link="ExternalNamespaces.cs" />
namespace ATLAdapter { }
namespace SRTLogicalFileCom { }
namespace LBUtilities { }
namespace FMUTILSLib { }
namespace DDS { }
namespace FPanelFX { }
namespace DDSSchedLib { }
namespace DDSSendToHelper { }
namespace DDS_Constants { }
namespace DDSVSSApps { }
namespace DTFileHandlingApps { }
namespace DDSClientUtils { }
namespace DirectoryTreeUtils { }
namespace Win32Utils { }
namespace F2FDictionary { }
namespace CH.Services.Utils { }
