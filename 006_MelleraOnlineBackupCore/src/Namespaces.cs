// Namespaces that files of this project import but that hold no types.

namespace Mellera.OnlineBackup.Core.Extensions
{
}

namespace Mellera.OnlineBackup.Core.PubSub
{
}

namespace Mellera.OnlineBackup.Core.Settings
{
}
