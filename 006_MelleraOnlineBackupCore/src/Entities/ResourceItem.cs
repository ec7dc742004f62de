/*
 * Snapshots a file or directory from its FileSystemInfo as an IResourceItem that starts with an
 * empty RemoteId and no blacklist reason. Both public constructors chain to the private one, which
 * copies the name, path, times and attributes. Each public constructor then sets Size: the file
 * length, or 0 for a directory.
 */
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Enumerators;
using System;
using System.IO;

namespace Mellera.OnlineBackup.Core.Entities
{
    internal class ResourceItem : IResourceItem
    {
        public ResourceItem(FileInfo fileInfo) : this((FileSystemInfo)fileInfo)
        {
            Size = fileInfo.Length;
        }

        public ResourceItem(DirectoryInfo dirInfo) : this((FileSystemInfo)dirInfo)
        {
            Size = 0;
        }

        private ResourceItem(FileSystemInfo fileSystemInfo)
        {
            DateTime accessed = fileSystemInfo.LastAccessTimeUtc;
            DateTime created = fileSystemInfo.CreationTimeUtc;
            DateTime modified = fileSystemInfo.LastWriteTimeUtc;

            // A last-access time at or before the file-time zero point counts as unset. It is
            // replaced by the later of the creation and write times; for example, created 10:00
            // and written 12:15 gives an access time of 12:15.
            if (accessed <= DateTime.FromFileTimeUtc(0))
            {
                accessed = created > modified ? created : modified;
            }

            RemoteId = Guid.Empty; //This value is set from files service when we have sent "ref"
            FullPath = fileSystemInfo.FullName;
            Name = fileSystemInfo.Name;
            Created = created;
            Modified = modified;
            Accessed = accessed;
            Attributes = fileSystemInfo.Attributes;
            BlackListReason = BlackListReason.NotBlackListed;
        }

        public Guid RemoteId { get; set; }
        public string FullPath { get; set; }
        public string Name { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        public DateTime Accessed { get; set; }
        public FileAttributes Attributes { get; set; }
        public long Size { get; set; }
        public BlackListReason BlackListReason { get; private set; }
    }
}
