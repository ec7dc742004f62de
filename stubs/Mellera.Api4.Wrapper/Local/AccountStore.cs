// Stand-in for the vendor's Mellera.Api4.Wrapper web API client and its backup server (see README, "Stand-ins").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;

namespace Mellera.Api4.Wrapper.Local
{
    /// <summary>
    /// One account's data: index.json (clients, folders, files, uploads) changed only under index.lock,
    /// file contents in blobs/, bytes of unfinished uploads in uploads/.
    /// </summary>
    internal sealed class AccountStore
    {
        internal AccountStore(string root, string username)
        {
            Username = username;
            Folder = Path.Combine(Path.GetFullPath(root), StubServer.GetUserId(username).ToString("N"));
        }

        internal string Username { get; }

        internal string Folder { get; }

        internal string BlobPath(string blob) => Path.Combine(Folder, "blobs", blob);

        internal string PartPath(Guid uploadId) => Path.Combine(Folder, "uploads", uploadId.ToString("N") + ".part");

        internal T Read<T>(Func<AccountIndex, T> work) => Run(work, false);

        internal T Write<T>(Func<AccountIndex, T> work) => Run(work, true);

        private T Run<T>(Func<AccountIndex, T> work, bool save)
        {
            Directory.CreateDirectory(Path.Combine(Folder, "blobs"));
            Directory.CreateDirectory(Path.Combine(Folder, "uploads"));
            var indexPath = Path.Combine(Folder, "index.json");
            using (OpenLock())
            {
                var index = File.Exists(indexPath)
                    ? JsonSerializer.Deserialize<AccountIndex>(File.ReadAllBytes(indexPath))
                    : new AccountIndex();
                var result = work(index);
                if (save)
                {
                    var temp = indexPath + ".tmp";
                    File.WriteAllBytes(temp, JsonSerializer.SerializeToUtf8Bytes(index));
                    File.Move(temp, indexPath, true);
                }
                return result;
            }
        }

        /// <summary>The lock is shared by every process using this folder (main app, background pass, restore client).</summary>
        private FileStream OpenLock()
        {
            var lockPath = Path.Combine(Folder, "index.lock");
            while (true)
            {
                try
                {
                    return new FileStream(lockPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException)
                {
                    Thread.Sleep(10);
                }
            }
        }
    }

    internal sealed class AccountIndex
    {
        /// <summary>Bytes the account may hold (1 TB unless a test sets it).</summary>
        public long Quota { get; set; } = 1_000_000_000_000;
        public List<ClientRecord> Clients { get; set; } = new List<ClientRecord>();
        public List<FolderRecord> Folders { get; set; } = new List<FolderRecord>();
        public List<FileRecord> Files { get; set; } = new List<FileRecord>();
        public List<UploadRecord> Uploads { get; set; } = new List<UploadRecord>();

        internal FolderRecord Folder(Guid id) => Folders.FirstOrDefault(f => f.Id == id);

        internal FileRecord File(Guid id) => Files.FirstOrDefault(f => f.Id == id);

        /// <summary>The file Name under ParentId; names compare without case.</summary>
        internal FileRecord File(Guid parentId, string name) =>
            Files.FirstOrDefault(f => f.ParentId == parentId && string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>The folder and every folder below it.</summary>
        internal List<FolderRecord> Subtree(FolderRecord top)
        {
            var result = new List<FolderRecord> { top };
            for (var i = 0; i < result.Count; i++)
            {
                result.AddRange(Folders.Where(f => f.ParentId == result[i].Id));
            }
            return result;
        }
    }

    internal sealed class ClientRecord
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid FolderId { get; set; }
    }

    internal sealed class FolderRecord
    {
        public Guid Id { get; set; }
        public Guid ParentId { get; set; }
        public string Name { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        public DateTime Accessed { get; set; }
        public int Attributes { get; set; }
    }

    internal sealed class FileRecord
    {
        public Guid Id { get; set; }
        public Guid ParentId { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        public DateTime Accessed { get; set; }
        public string Blob { get; set; }
    }

    internal sealed class UploadRecord
    {
        public Guid Id { get; set; }
        public Guid ParentId { get; set; }
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        public DateTime Accessed { get; set; }
    }
}
