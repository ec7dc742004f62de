/*
 * Records one transfer-history entry and its kind. None is the last member, with value 3, so
 * default(TransferHistoryItemType) is Upload, not None.
 */
using System;

namespace Mellera.OnlineBackup.Common.Entities
{
    public enum TransferHistoryItemType
    {
        Upload,
        Download,
        Delete,
        None
    }

    public interface ITransferHistoryItem
    {
        int Id { get; }
        string FullPath { get; }
        bool IsDirectory { get; }
        DateTime Time { get; }
        long Size { get; }
        TransferHistoryItemType Type { get; }
    }
}
