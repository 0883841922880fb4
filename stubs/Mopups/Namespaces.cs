// Stand-in for Mopups namespaces that callers import without using a type of them.
namespace Mopups.Models { internal static class NamespaceAnchor { } }
namespace Mopups.PreloadPages { internal static class NamespaceAnchor { } }
namespace Mopups.PreBaked.CSharp.Interfaces { internal static class NamespaceAnchor { } }
namespace Mopups.PreBaked.Popups { internal static class NamespaceAnchor { } }
namespace Mopups.PreBaked.PopupPages { internal static class NamespaceAnchor { } }
namespace Mopups.PreBaked.Pages.Base { internal static class NamespaceAnchor { } }
