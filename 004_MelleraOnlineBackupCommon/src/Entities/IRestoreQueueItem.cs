/*
 * Describes one queued restore entry: it pairs a server RemoteId with a LocalPath and adds size,
 * modify time, a directory flag and a license id.
 */
using System;

namespace Mellera.OnlineBackup.Common.Entities
{
    public interface IRestoreQueueItem
    {
        int Id { get; }
        Guid RemoteId { get; }
        string LocalPath { get; }
        long Size { get; }
        DateTime ModifyDate { get; }
        bool IsDirectory { get; }
        Guid LicenseId { get; }
    }
}
