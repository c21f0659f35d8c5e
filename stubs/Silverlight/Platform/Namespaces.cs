// Stand-in for Silverlight and Telerik namespaces that the project's using directives name but
// whose types it never calls: one internal type in each, so that the directives resolve.
namespace System.Windows.Automation { internal static class Namespace { } }
namespace System.Windows.Automation.Peers { internal static class Namespace { } }
namespace System.Windows.Automation.Provider { internal static class Namespace { } }
namespace System.Windows.Ink { internal static class Namespace { } }
namespace System.Windows.Media.Effects { internal static class Namespace { } }
namespace System.Windows.Resources { internal static class Namespace { } }
namespace Telerik.Windows { internal static class Namespace { } }
