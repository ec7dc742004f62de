// Namespaces that other files import (using) although nothing in them is used. A namespace
// reaches another assembly only through a type in it, hence one empty internal class each.
namespace Mellera.OnlineBackup.Common.Essential { internal static class NamespaceMarker { } }
namespace Mellera.OnlineBackup.Common.Exceptions.Extensions { internal static class NamespaceMarker { } }
namespace Mellera.OnlineBackup.Common.Exceptions.Server { internal static class NamespaceMarker { } }
namespace Mellera.OnlineBackup.Common.Logging { internal static class NamespaceMarker { } }
namespace Mellera.OnlineBackup.Common.Settings { internal static class NamespaceMarker { } }
