// Stand-in for the vendor's Mellera.Api4.Wrapper web API client and its backup server (see README, "Stand-ins").
using System;

namespace Mellera.Api4.Wrapper.Entities
{
    /// <summary>A file to upload (IUploadService.StartResumableAsync).</summary>
    public class FileMetadata
    {
        public string FileName { get; set; }
        public DateTime Accessed { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        public Guid ParentId { get; set; }
        public long FileSize { get; set; }
    }

    /// <summary>A folder to find or create (IFilesService.CreateFolderAsync).</summary>
    public class FolderMetadata
    {
        public Guid ParentId { get; set; }
        public string Name { get; set; }
        public DateTime Created { get; set; }
        public DateTime Accessed { get; set; }
        public DateTime Modified { get; set; }
        public short Attributes { get; set; }
    }

    /// <summary>The answer to an upload chunk: the offset the next chunk starts at.</summary>
    public class UploadChunkResult
    {
        public long Progress { get; set; }
    }

    /// <summary>The identity token's claims the program reads.</summary>
    public class IdentityToken
    {
        public string WebUrlApi { get; set; }
    }
}
