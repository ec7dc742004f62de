// Stand-in for the vendor's Mellera.Api4.Wrapper web API client and its backup server (see README, "Stand-ins").
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Mellera.Api4.Wrapper.Configuration;
using Mellera.Api4.Wrapper.Exceptions;
using Mellera.Api4.Wrapper.Local;

namespace Mellera.Api4.Wrapper.Services.Impl
{
    public class DownloadService : AccountServiceBase, IDownloadService
    {
        public DownloadService(ITokenStore tokenStore, ServiceOptions serviceOptions)
            : base(tokenStore, serviceOptions)
        {
        }

        /// <summary>The file's content; a new upload of the file does not disturb a stream already open.</summary>
        public async Task<Stream> GetFileAsync(Guid id, CancellationToken cancellationToken = default)
        {
            var account = await OpenAccountAsync(cancellationToken);
            return account.Read<Stream>(index =>
            {
                var file = index.File(id) ?? throw new ApiException(StatusCode.RESOURCE_DOES_NOT_EXIST, $"No file {id}.");
                return new FileStream(account.BlobPath(file.Blob), FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete);
            });
        }
    }
}
