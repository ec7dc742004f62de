/*
 * Checks how a server-shaped backup policy converts into the client's IPolicy and how that policy
 * filters files, and how a backup set decides whether a path lies under its folders. ServerPolicy
 * builds the server object that ToPolicy converts; the first test writes real files in a temporary
 * folder and asks the policy why each is blacklisted, passing one IsBlackListedCache to every
 * check. The second test uses an in-memory backup set with one included folder. ServerPolicy is
 * internal, so other test classes can build the same policy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mellera.Api4.Wrapper.Entities;
using Mellera.OnlineBackup.Common.Assemblers;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Enumerators;
using Mellera.OnlineBackup.Common.Extensions;
using Xunit;

namespace MelleraOnlineBackup.Tests.Common
{
    public class PolicyTests
    {
        /// <summary>
        /// An account policy as the server sends it, with a PC section.
        /// </summary>
        internal static BackupPolicy ServerPolicy(string excludedPath, string defaultItem, bool userCanChangeDelete = true)
        {
            // The blacklist mixes wildcard file names, a folder name with a leading backslash, one
            // absolute path for the PC platform and a size limit; the default set names one given
            // item and one path that does not exist.
            return new BackupPolicy
            {
                Blacklist = new BackupBlacklist
                {
                    Files = new BackupBlacklistFiles { File = new List<string> { "*.tmp", "* (1).txt" } },
                    Dirs = new BackupBlacklistDirs { Dir = new List<string> { @"\node_modules" } },
                    AbsolutePaths = new List<BackupBlacklistAbsolutePaths> { new BackupBlacklistAbsolutePaths { Type = PlatformType.Pc, AbsolutePath = new List<string> { excludedPath } } },
                    MaxFileSize = 100
                },
                BackupSchedule = new BackupPolicyBackupSchedule { RealTimeBackupAvailible = true },
                AutomaticDelete = new BackupPolicyAutomaticDelete
                {
                    IsEnabledDefaultValue = true,
                    UserCanChange = userCanChangeDelete,
                    AvailibleSettings = new AutomaticDeleteAvailibleSettings { Days = new List<int> { 30, 60, 90 } }
                },
                MaxUploadSpeed = 1000000,
                MaxDownloadSpeed = 2000000,
                DefaultBackupSet = new List<BackupPolicyDefaultBackupSet> { new BackupPolicyDefaultBackupSet { Type = PlatformType.Pc, BackupSetItem = new List<string> { defaultItem, "/does/not/exist" } } }
            };
        }

        // A6: the scan keeps out what the account's policy blacklists.
        [Fact]
        public void PolicyKeepsBlacklistedFilesOut()
        {
            // Each run gets its own temporary folder, removed in finally even when an assertion
            // fails.
            var root = Directory.CreateTempSubdirectory("mellera-policy").FullName;
            try
            {
                Directory.CreateDirectory(Path.Combine(root, "node_modules"));
                Directory.CreateDirectory(Path.Combine(root, "excluded"));
                // Writes a zero-filled file of the given size under root and returns its full
                // path.
                string File(string name, int size)
                {
                    var path = Path.Combine(root, name);
                    System.IO.File.WriteAllBytes(path, new byte[size]);
                    return path;
                }

                // The root folder itself is the default backup item, and its excluded subfolder is
                // the absolute blacklisted path.
                IPolicy policy = ServerPolicy(Path.Combine(root, "excluded"), root).ToPolicy();

                // The server lists two default items but only one node comes out of the
                // conversion.
                Assert.Equal(BackupSetItemType.Include, Assert.Single(policy.DefaultBackupSetNodes).Type);
                Assert.Equal(new[] { 30, 60, 90 }, policy.AutomaticDeleteAvailableSettings);
                Assert.Equal(1000000, policy.MaxUploadLimit);

                // The same cache goes to every check below, as it would across a scan of many
                // files.
                var cache = new IsBlackListedCache();
                // Keeps only the out reason; the method's own return value is ignored.
                BlackListReason Reason(string path)
                {
                    policy.IsFileBlacklisted(new FileInfo(path), cache, out var reason);
                    return reason;
                }
                // 99 bytes is under MaxFileSize 100 and the name matches no pattern, so nothing
                // blacklists it.
                Assert.Equal(BlackListReason.None, Reason(File("keep.txt", 99)));
                Assert.Equal(BlackListReason.BlackListedFileName, Reason(File("a.tmp", 1)));
                Assert.Equal(BlackListReason.BlackListedFileName, Reason(File("notes (1).txt", 1)));
                // A file of exactly 100 bytes is rejected for size, so the limit excludes files
                // equal to it.
                Assert.Equal(BlackListReason.FileSize, Reason(File("big.bin", 100)));
                // The backslash folder pattern matches the node_modules folder in a path built
                // with the platform's own separator.
                Assert.Equal(BlackListReason.BlacklistedParent, Reason(File(Path.Combine("node_modules", "x.txt"), 1)));
                // A file inside the absolute blacklisted path is reported through its parent, not
                // by its name.
                Assert.Equal(BlackListReason.BlacklistedParent, Reason(File(Path.Combine("excluded", "y.txt"), 1)));
                Assert.True(policy.IsPathBlacklisted(Path.Combine(root, "excluded")));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        // A6: a path is in the backup set when it is an included folder or lies below one, not
        // when it lies in a sibling folder whose name starts the same.
        [Fact]
        public void BackupSetIncludesOnlyWhatIsBelowItsFolders()
        {
            // Data and Data2 share a text prefix, which the last assertion relies on.
            var data = Path.Combine(Path.GetTempPath(), "Data");
            var backupSet = new BackupSet { IncludedPaths = new[] { new BackupSetItem(data) } };

            Assert.True(backupSet.IsPathIncludedInBackupset(data));
            Assert.True(backupSet.IsPathIncludedInBackupset(Path.Combine(data, "a.txt")));
            // data + "2" starts with the included path as text, so a plain StartsWith would
            // include it; false here shows the match needs a separator boundary.
            Assert.False(backupSet.IsPathIncludedInBackupset(Path.Combine(data + "2", "a.txt")));
        }

        /// <summary>
        /// IBackupSet with fixed values; IncludedPaths is the only member the test sets.
        /// </summary>
        private class BackupSet : IBackupSet
        {
            public int Id => 1;
            public Guid LicenseId => Guid.Empty;
            public string Name => "PC";
            public IEnumerable<IBackupSetItem> IncludedPaths { get; set; }
            public IEnumerable<IBackupSetItem> ExcludedPaths => Enumerable.Empty<IBackupSetItem>();
            public LastStatus LastStatus => LastStatus.Ok;
            public DateTime LastScan => DateTime.MinValue;
        }

        /// <summary>
        /// Each item is an included directory, the kind the path check compares against.
        /// </summary>
        private record BackupSetItem(string Path) : IBackupSetItem
        {
            public bool IsDirectory => true;
            public BackupSetItemType Type => BackupSetItemType.Include;
        }
    }
}
