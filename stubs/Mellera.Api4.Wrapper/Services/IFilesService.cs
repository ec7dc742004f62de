// Stand-in for the vendor's Mellera.Api4.Wrapper web API client and its backup server (see README, "Stand-ins").
using System;
using System.Threading;
using System.Threading.Tasks;
using Mellera.Api4.Wrapper.Entities;

namespace Mellera.Api4.Wrapper.Services
{
    public interface IFilesService
    {
        /// <summary>Finds or creates the folder Name under ParentId.</summary>
        Task<ResourceDir> CreateFolderAsync(FolderMetadata folder, CancellationToken cancellationToken);

        Task<ResourceFile> GetFileAsync(Guid id, CancellationToken cancellationToken);

        /// <summary>Deletes a file, or a folder with everything under it.</summary>
        Task DeletePathAsync(Guid id, CancellationToken cancellationToken);
    }
}
