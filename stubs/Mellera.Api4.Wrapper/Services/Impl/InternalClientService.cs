// Stand-in for the vendor's Mellera.Api4.Wrapper web API client and its backup server (see README, "Stand-ins").
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mellera.Api4.Wrapper.Configuration;
using Mellera.Api4.Wrapper.Entities;
using Mellera.Api4.Wrapper.Exceptions;
using Mellera.Api4.Wrapper.Local;

namespace Mellera.Api4.Wrapper.Services.Impl
{
    public class InternalClientService : AccountServiceBase, IInternalClientService
    {
        public InternalClientService(ITokenStore tokenStore, ServiceOptions serviceOptions)
            : base(tokenStore, serviceOptions)
        {
        }

        /// <summary>
        /// Everything under the folder. The folder itself comes first, with an empty ParentId and Name "",
        /// so the level below it (the drive letters under a client's root folder) starts the paths.
        /// </summary>
        public async Task<Root> GetFileListAsync(Guid folderId, CancellationToken cancellationToken)
        {
            var account = await OpenAccountAsync(cancellationToken);
            return account.Read(index =>
            {
                var top = index.Folder(folderId) ?? throw new ApiException(StatusCode.ItemNotFound, $"No folder {folderId}.");
                var folders = index.Subtree(top);
                var dirs = folders.Select(FilesService.ToResourceDir).ToList();
                dirs[0].ParentId = Guid.Empty;
                dirs[0].Name = string.Empty;
                var ids = folders.Select(f => f.Id).ToHashSet();
                var files = index.Files.Where(f => ids.Contains(f.ParentId)).Select(FilesService.ToResourceFile).ToList();
                return new Root { Dirs = dirs, Files = files };
            });
        }
    }
}
