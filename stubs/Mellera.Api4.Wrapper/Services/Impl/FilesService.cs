// Stand-in for the vendor's Mellera.Api4.Wrapper web API client and its backup server (see README, "Stand-ins").
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mellera.Api4.Wrapper.Configuration;
using Mellera.Api4.Wrapper.Entities;
using Mellera.Api4.Wrapper.Exceptions;
using Mellera.Api4.Wrapper.Local;

namespace Mellera.Api4.Wrapper.Services.Impl
{
    public class FilesService : AccountServiceBase, IFilesService
    {
        public FilesService(ITokenStore tokenStore, ServiceOptions serviceOptions)
            : base(tokenStore, serviceOptions)
        {
        }

        /// <summary>
        /// Returns the folder Name under ParentId (names compare without case), creating it when missing.
        /// Dates and attributes are stored only when the request carries dates.
        /// </summary>
        public async Task<ResourceDir> CreateFolderAsync(FolderMetadata folder, CancellationToken cancellationToken)
        {
            var account = await OpenAccountAsync(cancellationToken);
            var record = account.Write(index =>
            {
                if (index.Folder(folder.ParentId) == null)
                {
                    throw new ApiException(StatusCode.ItemNotFound, $"No folder {folder.ParentId}.");
                }
                if (string.IsNullOrEmpty(folder.Name))
                {
                    throw new ApiException(StatusCode.BAD_REQUEST, "A folder needs a name.");
                }
                if (index.File(folder.ParentId, folder.Name) != null)
                {
                    throw new ApiException(StatusCode.CONFLICT, $"A file named {folder.Name} is already there.");
                }
                var found = index.Folders.FirstOrDefault(f => f.ParentId == folder.ParentId && string.Equals(f.Name, folder.Name, StringComparison.OrdinalIgnoreCase));
                if (found == null)
                {
                    found = new FolderRecord { Id = Guid.NewGuid(), ParentId = folder.ParentId, Name = folder.Name };
                    index.Folders.Add(found);
                }
                if (folder.Modified != DateTime.MinValue)
                {
                    found.Created = folder.Created;
                    found.Modified = folder.Modified;
                    found.Accessed = folder.Accessed;
                    found.Attributes = folder.Attributes;
                }
                return found;
            });
            return ToResourceDir(record);
        }

        public async Task<ResourceFile> GetFileAsync(Guid id, CancellationToken cancellationToken)
        {
            var account = await OpenAccountAsync(cancellationToken);
            var file = account.Read(index => index.File(id))
                ?? throw new ApiException(StatusCode.RESOURCE_DOES_NOT_EXIST, $"No file {id}.");
            return ToResourceFile(file);
        }

        /// <summary>Deletes a file, or a folder with all it holds.</summary>
        public async Task DeletePathAsync(Guid id, CancellationToken cancellationToken)
        {
            var account = await OpenAccountAsync(cancellationToken);
            var blobs = account.Write(index =>
            {
                var file = index.File(id);
                var folder = index.Folder(id);
                if (file == null && folder == null)
                {
                    throw new ApiException(StatusCode.ItemNotFound, $"No file or folder {id}.");
                }
                var folderIds = folder == null ? new Guid[0] : index.Subtree(folder).Select(f => f.Id).ToArray();
                var files = index.Files.Where(f => f.Id == id || folderIds.Contains(f.ParentId)).ToList();
                index.Files.RemoveAll(files.Contains);
                index.Folders.RemoveAll(f => folderIds.Contains(f.Id));
                return files.Select(f => f.Blob).ToList();
            });
            foreach (var blob in blobs)
            {
                File.Delete(account.BlobPath(blob));
            }
        }

        internal static ResourceDir ToResourceDir(FolderRecord folder)
        {
            return new ResourceDir
            {
                Id = folder.Id,
                ParentId = folder.ParentId,
                Name = folder.Name,
                Created = DateTime.SpecifyKind(folder.Created, DateTimeKind.Utc),
                Modified = DateTime.SpecifyKind(folder.Modified, DateTimeKind.Utc),
                Accessed = DateTime.SpecifyKind(folder.Accessed, DateTimeKind.Utc),
                Attribute = folder.Attributes
            };
        }

        internal static ResourceFile ToResourceFile(FileRecord file)
        {
            return new ResourceFile
            {
                Id = file.Id,
                DirectoryId = file.ParentId,
                Name = file.Name,
                Size = file.Size,
                Created = DateTime.SpecifyKind(file.Created, DateTimeKind.Utc),
                Modified = DateTime.SpecifyKind(file.Modified, DateTimeKind.Utc),
                Accessed = DateTime.SpecifyKind(file.Accessed, DateTimeKind.Utc)
            };
        }
    }
}
