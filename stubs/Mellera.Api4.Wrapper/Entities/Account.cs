// Stand-in for the vendor's Mellera.Api4.Wrapper web API client and its backup server (see README, "Stand-ins").
using System;

namespace Mellera.Api4.Wrapper.Entities
{
    public class User
    {
        public Guid Id { get; set; }
        public string Username { get; set; }
        public string FriendlyUsername { get; set; }
    }

    public class UserStorage
    {
        /// <summary>Bytes still free; long.MaxValue means unlimited.</summary>
        public long Available { get; set; }
    }

    public class Subscription
    {
        public bool IsTrial { get; set; }
    }

    public class WebUrls
    {
        public string BackupManagementUrl { get; set; }
        public string AccountUrl { get; set; }
    }

    public class RootFolder
    {
    }

    public class SyncPolicy
    {
    }
}
