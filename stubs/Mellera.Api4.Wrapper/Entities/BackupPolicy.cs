// Stand-in for the vendor's Mellera.Api4.Wrapper web API client and its backup server (see README, "Stand-ins").
using System.Collections.Generic;

namespace Mellera.Api4.Wrapper.Entities
{
    /// <summary>The account's backup policy.</summary>
    public class BackupPolicy
    {
        public BackupBlacklist Blacklist { get; set; }
        public BackupPolicyBackupSchedule BackupSchedule { get; set; }
        public BackupPolicyAutomaticDelete AutomaticDelete { get; set; }
        public long MaxUploadSpeed { get; set; }
        public long MaxDownloadSpeed { get; set; }
        public List<BackupPolicyDefaultBackupSet> DefaultBackupSet { get; set; }
    }

    public class BackupBlacklist
    {
        public BackupBlacklistFiles Files { get; set; }
        public BackupBlacklistDirs Dirs { get; set; }
        public List<BackupBlacklistAbsolutePaths> AbsolutePaths { get; set; }
        public long MaxFileSize { get; set; }
        public bool Hidden { get; set; }
        public bool External { get; set; }
        public bool Network { get; set; }
        public bool System { get; set; }
    }

    public class BackupBlacklistFiles
    {
        public List<string> File { get; set; }
    }

    public class BackupBlacklistDirs
    {
        public List<string> Dir { get; set; }
    }

    public class BackupBlacklistAbsolutePaths
    {
        public PlatformType Type { get; set; }
        public List<string> AbsolutePath { get; set; }
    }

    public class BackupPolicyDefaultBackupSet
    {
        public PlatformType Type { get; set; }
        public List<string> BackupSetItem { get; set; }
    }

    public class BackupPolicyBackupSchedule
    {
        public bool RealTimeBackupAvailible { get; set; }
    }

    public class BackupPolicyAutomaticDelete
    {
        public bool IsEnabledDefaultValue { get; set; }
        public bool UserCanChange { get; set; }
        public AutomaticDeleteAvailibleSettings AvailibleSettings { get; set; }
    }

    public class AutomaticDeleteAvailibleSettings
    {
        public List<int> Days { get; set; }
    }

    public enum PlatformType
    {
        Pc,
    }
}
