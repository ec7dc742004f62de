// Stand-in for the vendor's Mellera.Api4.Wrapper web API client and its backup server (see README, "Stand-ins").
using System;
using System.Collections.Generic;

namespace Mellera.Api4.Wrapper.Entities
{
    /// <summary>A folder's whole subtree; the listed folder itself is the dir with an empty ParentId and Name "".</summary>
    public class Root
    {
        public List<ResourceDir> Dirs { get; set; }
        public List<ResourceFile> Files { get; set; }
    }

    public class ResourceDir
    {
        public Guid Id { get; set; }
        public Guid ParentId { get; set; }
        public string Name { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        public DateTime Accessed { get; set; }
        public int Attribute { get; set; }
    }

    public class ResourceFile
    {
        public Guid Id { get; set; }
        public Guid DirectoryId { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        public DateTime Accessed { get; set; }
        public int Attribute { get; set; }
    }
}
