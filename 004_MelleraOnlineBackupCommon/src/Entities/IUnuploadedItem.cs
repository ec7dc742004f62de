/*
 * Describes an item that was not uploaded, with its category and a blacklist reason.
 */
using System;
using Mellera.OnlineBackup.Common.Enumerators;

namespace Mellera.OnlineBackup.Common.Entities
{
    /// <summary>
    /// Values run from 0 to 2. Blacklisted, Failed and Missing are aliases that equal the first
    /// three members.
    /// </summary>
    public enum UnuploadedItemType
    {
        BlackList,
        FailedUpload,
        MissingBackupSetNode,
        Blacklisted = BlackList,
        Failed = FailedUpload,
        Missing = MissingBackupSetNode
    }

    public interface IUnuploadedItem
    {
        string FullPath { get; }
        bool IsDirectory { get; }
        UnuploadedItemType Type { get; }
        BlackListReason BlackListReason { get; }
    }
}
