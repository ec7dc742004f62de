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
    /// <summary>
    /// Resumable uploads. The session's bytes so far are a .part file whose length is the progress; the chunk
    /// that brings it to the total length stores the file under ParentId/FileName (replacing a file of that name).
    /// </summary>
    public class UploadService : AccountServiceBase, IUploadService
    {
        public UploadService(ITokenStore tokenStore, ServiceOptions serviceOptions)
            : base(tokenStore, serviceOptions)
        {
        }

        /// <summary>InsufficientStorage when the file does not fit in what the account has left.</summary>
        public async Task<Uri> StartResumableAsync(FileMetadata fileMetadata, CancellationToken cancellationToken)
        {
            var account = await OpenAccountAsync(cancellationToken);
            var id = account.Write(index =>
            {
                if (index.Folder(fileMetadata.ParentId) == null)
                {
                    throw new ApiException(StatusCode.ItemNotFound, $"No folder {fileMetadata.ParentId}.");
                }
                if (string.IsNullOrEmpty(fileMetadata.FileName))
                {
                    throw new ApiException(StatusCode.BAD_REQUEST, "A file needs a name.");
                }
                var replaced = index.File(fileMetadata.ParentId, fileMetadata.FileName)?.Size ?? 0;
                if (fileMetadata.FileSize > index.Quota - index.Files.Sum(f => f.Size) + replaced)
                {
                    throw new ApiException(StatusCode.InsufficientStorage, "The account has no room for the file.");
                }
                var upload = new UploadRecord
                {
                    Id = Guid.NewGuid(),
                    ParentId = fileMetadata.ParentId,
                    FileName = fileMetadata.FileName,
                    FileSize = fileMetadata.FileSize,
                    Created = fileMetadata.Created,
                    Modified = fileMetadata.Modified,
                    Accessed = fileMetadata.Accessed
                };
                File.WriteAllBytes(account.PartPath(upload.Id), new byte[0]);
                index.Uploads.Add(upload);
                return upload.Id;
            });
            return new Uri(account.PartPath(id));
        }

        /// <summary>Writes the chunk at offset; the returned Progress is the offset the next chunk starts at.</summary>
        public async Task<UploadChunkResult> UploadChunkAsync(Uri uploadUri, Stream chunk, long offset, long totalLength, CancellationToken cancellationToken)
        {
            var account = await OpenAccountAsync(cancellationToken);
            return account.Write(index =>
            {
                var upload = FindUpload(index, uploadUri);
                var partPath = account.PartPath(upload.Id);
                long length;
                using (var part = new FileStream(partPath, FileMode.Open, FileAccess.ReadWrite))
                {
                    if (offset <= part.Length)
                    {
                        part.SetLength(offset);
                        part.Position = offset;
                        chunk.CopyTo(part);
                    }
                    length = part.Length;
                }
                if (length > totalLength)
                {
                    throw new ApiException(StatusCode.BAD_REQUEST, "More bytes than the file's length.");
                }
                if (length == totalLength)
                {
                    var blob = Guid.NewGuid().ToString("N");
                    File.Move(partPath, account.BlobPath(blob));
                    var file = index.File(upload.ParentId, upload.FileName);
                    if (file == null)
                    {
                        file = new FileRecord { Id = Guid.NewGuid(), ParentId = upload.ParentId, Name = upload.FileName };
                        index.Files.Add(file);
                    }
                    else
                    {
                        File.Delete(account.BlobPath(file.Blob));
                    }
                    file.Size = length;
                    file.Created = upload.Created;
                    file.Modified = upload.Modified;
                    file.Accessed = upload.Accessed;
                    file.Blob = blob;
                    index.Uploads.Remove(upload);
                }
                return new UploadChunkResult { Progress = length };
            });
        }

        public async Task<long> GetResumableStatusAsync(Uri uploadUri, CancellationToken cancellationToken)
        {
            var account = await OpenAccountAsync(cancellationToken);
            return account.Read(index => new FileInfo(account.PartPath(FindUpload(index, uploadUri).Id)).Length);
        }

        public async Task AbortResumableAsync(Uri uploadUri, CancellationToken cancellationToken)
        {
            var account = await OpenAccountAsync(cancellationToken);
            account.Write(index =>
            {
                var upload = FindUpload(index, uploadUri);
                File.Delete(account.PartPath(upload.Id));
                return index.Uploads.Remove(upload);
            });
        }

        /// <summary>The session an upload URI names (its last segment is the session id); NotFound when unknown.</summary>
        private static UploadRecord FindUpload(AccountIndex index, Uri uploadUri)
        {
            Guid.TryParseExact(Path.GetFileNameWithoutExtension(uploadUri.AbsolutePath), "N", out var id);
            return index.Uploads.FirstOrDefault(u => u.Id == id)
                ?? throw new ApiException(StatusCode.NotFound, $"No upload {uploadUri}.");
        }
    }
}
