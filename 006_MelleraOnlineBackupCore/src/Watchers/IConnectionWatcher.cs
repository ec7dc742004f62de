using Mellera.OnlineBackup.Common.Utils;

namespace Mellera.OnlineBackup.Core.Watchers
{
    /// <summary>
    /// Follows whether the network is reachable and tells the message bus when that changes.
    /// </summary>
    public interface IConnectionWatcher
    {
        ConnectionState ConnectionState { get; }
    }
}
