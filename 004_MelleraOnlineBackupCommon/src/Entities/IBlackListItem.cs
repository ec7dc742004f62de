/*
 * Read-only blacklist entry: an Id, a path, a directory flag and the BlackListReason for
 * blacklisting it.
 */
using Mellera.OnlineBackup.Common.Enumerators;

namespace Mellera.OnlineBackup.Common.Entities
{
    public interface IBlackListItem
    {
        #region Properties

        int Id { get; }
        string Path { get; }
        bool IsDirectory { get; }
        BlackListReason Reason { get; }

        #endregion
    }
}
