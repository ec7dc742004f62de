// Stand-in for the vendor's Mellera.Api4.Wrapper web API client and its backup server (see README, "Stand-ins").
using System;
using System.Collections.Generic;

namespace Mellera.Api4.Wrapper.Entities
{
    /// <summary>A registered backup client (one computer), also called the licence; Id is the licence id.</summary>
    public class BackupClient
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        /// <summary>The client's root folder.</summary>
        public Guid FolderId { get; set; }
    }

    public class BackupClients
    {
        public List<BackupClient> Clients { get; set; }
    }
}
