/*
 * Read-only deserted-file record with a local Id, a remote GUID, its full path, size, directory
 * flag and detection date.
 */
using System;

namespace Mellera.OnlineBackup.Common.Entities
{
    public interface IDesertedFileItem
    {
        #region Properties

        int Id { get; }
        Guid RemoteId { get; }
        string FullPath { get; }
        bool IsDirectory { get; }
        long Size { get; }
        DateTime DetectedDate { get; }

        #endregion
    }
}
