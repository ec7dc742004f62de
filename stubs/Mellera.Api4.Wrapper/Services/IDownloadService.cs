// Stand-in for the vendor's Mellera.Api4.Wrapper web API client and its backup server (see README, "Stand-ins").
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Mellera.Api4.Wrapper.Services
{
    public interface IDownloadService
    {
        Task<Stream> GetFileAsync(Guid id, CancellationToken cancellationToken = default);
    }
}
