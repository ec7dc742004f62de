/*
 * Describes one queued upload entry: a path, a size, a modify time and a directory flag.
 */
using System;

namespace Mellera.OnlineBackup.Common.Entities
{
    public interface IUploadQueueItem
    {
        int Id { get; }
        string Path { get; }
        long Size { get; }
        DateTime ModifyDate { get; }
        bool IsDirectory { get; }
    }
}
