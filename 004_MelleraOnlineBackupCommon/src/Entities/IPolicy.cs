/*
 * Describes a backup policy: a file size cap, upload and download caps, blacklists by file-name
 * pattern, directory name and absolute path, exclusion flags for network, external, hidden and
 * system items, and automatic-delete defaults.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Mellera.OnlineBackup.Common.Entities
{
    public interface IPolicy
    {
        long MaxFileSize { get; }
        /// <summary>
        /// Entries are Regex objects, so each match uses the RegexOptions it was built with, such
        /// as case sensitivity.
        /// </summary>
        IList<Regex> FileBlackList { get; }
        IList<string> DirectoryBlackList { get; }
        IList<string> AbsolutePathBlackList { get; }
        bool BlackListNetwork { get; }
        bool BlackListExternalDrives { get; }
        bool BlackListHidden { get; }
        bool BlackListSystem { get; }
        long MaxUploadLimit { get; }
        long MaxDownloadLimit { get; }
        bool RealTimeBackupAvailible { get; }
        bool AutomaticDeleteDefaultValue { get; }
        bool AutomaticDeleteCanUserChange { get; }
        IList<int> AutomaticDeleteAvailableSettings { get; }
        IList<IBackupSetItem> DefaultBackupSetNodes { get; }
    }
}
