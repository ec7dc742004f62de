// Stand-in for the vendor's Mellera.Api4.Wrapper web API client and its backup server (see README, "Stand-ins").
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Mellera.Api4.Wrapper.Entities;

namespace Mellera.Api4.Wrapper.Services
{
    /// <summary>Resumable uploads: start, send chunks until Progress reaches the length, or abort.</summary>
    public interface IUploadService
    {
        Task<Uri> StartResumableAsync(FileMetadata fileMetadata, CancellationToken cancellationToken);

        Task<UploadChunkResult> UploadChunkAsync(Uri uploadUri, Stream chunk, long offset, long totalLength, CancellationToken cancellationToken);

        Task<long> GetResumableStatusAsync(Uri uploadUri, CancellationToken cancellationToken);

        Task AbortResumableAsync(Uri uploadUri, CancellationToken cancellationToken);
    }
}
