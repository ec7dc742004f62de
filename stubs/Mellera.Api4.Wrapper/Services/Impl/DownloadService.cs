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
    public class DownloadService : IDownloadService
    {
        private readonly ITokenStore m_TokenStore;
        private readonly ServiceOptions m_ServiceOptions;

        public DownloadService(ITokenStore tokenStore, ServiceOptions serviceOptions)
        {
            m_TokenStore = tokenStore;
            m_ServiceOptions = serviceOptions;
        }

        /// <summary>The file's content; a new upload of the file does not disturb a stream already open.</summary>
        public async Task<Stream> GetFileAsync(Guid id, CancellationToken cancellationToken = default)
        {
            var account = await StubServer.OpenAccountAsync(m_TokenStore, m_ServiceOptions, cancellationToken);
            return account.Read<Stream>(index =>
            {
                var file = index.File(id) ?? throw new ApiException(StatusCode.RESOURCE_DOES_NOT_EXIST, $"No file {id}.");
                return new FileStream(account.BlobPath(file.Blob), FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete);
            });
        }
    }
}
