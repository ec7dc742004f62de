/*
 * Decides whether a file or directory is excluded from backup by an IPolicy. A file is checked by
 * name rule, then its parent chain, then size, then the checks shared with directories: absolute
 * path, System and Hidden attributes, and drive type. A directory is checked by name rule, then
 * its parent, then those shared checks. Each directory's outcome is recorded in an
 * IsBlackListedCache, so a shared ancestor is evaluated once per cache. Every check reports a
 * BlackListReason for the first rule that matched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using log4net;
using System.Linq;
using System.Reflection;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Enumerators;

namespace Mellera.OnlineBackup.Common.Extensions
{
    public static class ExtensionsToPolicy
    {
        private static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Drive list filled lazily by GetDrive and reread when a path's root is not found in it.
        /// </summary>
        private static DriveInfo[] m_drives;

        /// <summary>
        /// Checks if file or folder is blacklisted by policy.
        /// </summary>
        /// <param name="policy">Policy</param>
        /// <param name="path">File or directory to check if it is blacklisted</param>
        /// <returns>True if blacklisted False if not</returns>
        public static bool IsPathBlacklisted(this IPolicy policy, string path)
        {
            // A fresh cache for each call, so nothing is remembered between calls of this method.
            IsBlackListedCache cache = new IsBlackListedCache();

            if (File.Exists(path))
            {
                FileInfo fileinfo = new FileInfo(path);
                return IsFileBlacklisted(policy, fileinfo, cache);
            }
            else if (Directory.Exists(path))
            {
                //If it is a drive add trailing '\'
                if (path.EndsWith(":"))
                {
                    // A bare drive such as "D:" denotes the current directory on that drive; the
                    // backslash makes it denote the drive root "D:\".
                    path += "\\";
                }
                
                DirectoryInfo dirinfo = new DirectoryInfo(path);
                return IsDirectoryBlacklisted(policy, dirinfo, cache);
            }
            else
            {
                // Checking if file or folder is root like "C:"
                if (IsRoot(path))
                {
                    // Reached for a root that does not exist, such as "Z:\" with no Z drive. It is
                    // reported blacklisted, at the latest by the drive-type check, because no
                    // DriveInfo matches it.
                    DirectoryInfo dirinfo = new DirectoryInfo(path);
                    return IsDirectoryBlacklisted(policy, dirinfo, cache);
                }

                throw new ArgumentException(string.Format("File or folder did not exsit. Path: {0}", path));
            }
        }

        /// <summary>
        /// Checks if a file is blacklisted
        /// Checks:
        ///     File name
        ///     Parent dir
        ///     File size
        ///     
        /// </summary>
        public static bool IsFileBlacklisted(this IPolicy policy, FileInfo fileinfo, IsBlackListedCache cache)
        {
            return IsFileBlacklisted(policy, fileinfo, cache, out _);
        }

        /// <summary>
        /// Checks run in a fixed order and the first match sets reason. The parent check walks up
        /// the directory chain through the cache, so size is tested only for files whose folders
        /// all pass.
        /// </summary>
        public static bool IsFileBlacklisted(this IPolicy policy, FileInfo fileinfo, IsBlackListedCache cache, out BlackListReason reason)
        {
            if (policy.IsFilenameBlackListedDueToFileRule(fileinfo))
            {
                reason = BlackListReason.BlackListedFileName;
                return true;
            }
            else if (policy.IsDirectoryBlacklisted(fileinfo.Directory, cache))
            {
                reason = BlackListReason.BlacklistedParent;
                return true;
            }
            else if (policy.IsFileBlacklistedDueToFilesize(fileinfo))
            {
                reason = BlackListReason.FileSize;
                return true;
            }
            else
            {
                return policy.IsFileSysInfoBlacklisted(fileinfo, out reason);
            }
        }

        /// <summary>
        /// Checks if a Directory is blacklisted
        /// Checks:
        ///     Dir Name
        ///     Parent dir
        ///     Hidden
        ///     System
        ///     Drive type
        ///     
        /// </summary>
        public static bool IsDirectoryBlacklisted(this IPolicy policy, DirectoryInfo dirinfo, IsBlackListedCache cache)
        {
            return IsDirectoryBlacklisted(policy, dirinfo, cache, out _);
        }

        /// <summary>
        /// Consults the cache first: a cached None returns false, any other cached reason returns
        /// true, and only an unseen path is evaluated. Evaluation recurses into the parent before
        /// the path's own attribute checks, so every ancestor up to the root gets cached. AddPath
        /// runs only after a cache miss for this path, and the recursion adds only ancestors, so
        /// its Dictionary.Add never meets a duplicate.
        /// </summary>
        public static bool IsDirectoryBlacklisted(this IPolicy policy, DirectoryInfo dirinfo, IsBlackListedCache cache, out BlackListReason reason)
        {
            string path = dirinfo.FullName;

            BlackListReason cachedReason = BlackListReason.Unknown;
            bool? isBlacklistedCachedResult = cache.IsPathBlacklisted(dirinfo.FullName, out cachedReason);

            if (isBlacklistedCachedResult == true)
            {
                logger.Debug("Directory was marked as blacklisted in cache. Directory: " + path);
                reason = cachedReason;
                return true;
            }
            else if (isBlacklistedCachedResult == false)
            {
                reason = cachedReason;
                return false;
            }

            bool isBlacklisted = false;
            if (policy.IsDirectorynameBlackListedDueToDirectoryRule(dirinfo))
            {
                reason = BlackListReason.BlackListedDirectoryName;
                isBlacklisted = true;
            }
            else if (dirinfo.Parent != null && policy.IsDirectoryBlacklisted(dirinfo.Parent, cache))
            {
                reason = BlackListReason.BlacklistedParent;
                isBlacklisted = true;
            }
            else
            {
                isBlacklisted = policy.IsFileSysInfoBlacklisted(dirinfo, out reason);
            }

            // Outcomes of both kinds are stored, None included, so a later lookup can answer false
            // without re-evaluating.
            cache.AddPath(path, reason);

            return isBlacklisted;
        }

        /// <summary>
        /// Shared by files and directories. An UnauthorizedAccessException thrown by any of the
        /// four checks is logged and turned into a blacklisted result with reason
        /// UnauthorizedAccess.
        /// </summary>
        private static bool IsFileSysInfoBlacklisted(this IPolicy policy, FileSystemInfo fileinfo, out BlackListReason reason)
        {
            try
            {
                if (policy.IsFullPathBlacklisted(fileinfo))
                {
                    reason = BlackListReason.BlackListedPath;
                    return true;
                }

                if (policy.IsPathBlacklistedDueToSystem(fileinfo))
                {
                    reason = BlackListReason.System;
                    return true;
                }

                if (policy.IsPathBlacklistedDueToHidden(fileinfo))
                {
                    reason = BlackListReason.Hidden;
                    return true;
                }

                if (policy.IsDriveTypeBlackListed(fileinfo))
                {
                    reason = BlackListReason.DriveType;
                    return true;
                }
            }
            catch (UnauthorizedAccessException e)
            {
                logger.Debug(e);
                reason = BlackListReason.UnauthorizedAccess;
                return true;
            }

            reason = BlackListReason.None;
            return false;
        }

        private static bool IsPathBlacklistedDueToUnallowedChars(FileSystemInfo fileinfo)
        {
            if (!fileinfo.FullName.IsNormalized())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tests each FileBlackList entry against the file's name alone, without its folder, and
        /// stops at the first entry that matches.
        /// </summary>
        private static bool IsFilenameBlackListedDueToFileRule(this IPolicy policy, FileInfo fileinfo)
        {
            var blackListRegex = policy.FileBlackList.FirstOrDefault(f => f.IsMatch(fileinfo.Name));

            if (blackListRegex != null)
            {
                logger.Debug(fileinfo.FullName + " is blacklisted due to file rule \"" + blackListRegex.ToString() + "\"");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares the directory's own name with each DirectoryBlackList entry as a whole,
        /// ignoring case. "bin" matches a folder named BIN but not one named bin2.
        /// </summary>
        private static bool IsDirectorynameBlackListedDueToDirectoryRule(this IPolicy policy, DirectoryInfo dirinfo)
        {
            var blacklisted = policy.DirectoryBlackList.FirstOrDefault(b => b.Equals(dirinfo.Name, StringComparison.OrdinalIgnoreCase));
            if (blacklisted != null)
            {
                logger.Debug(dirinfo.Name + " is blacklisted due to folder \"" + blacklisted + "\"");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Requires an exact, case-insensitive match of the full path, so prefixes do not count. An
        /// entry naming a folder still excludes everything below it, because the parent walk runs
        /// this check on each ancestor.
        /// </summary>
        private static bool IsFullPathBlacklisted(this IPolicy policy, FileSystemInfo fileinfo)
        {
            if (policy.AbsolutePathBlackList.Any(p => p.Equals(fileinfo.FullName, StringComparison.OrdinalIgnoreCase)))
            {
                logger.Debug(fileinfo.FullName + " is blacklisted due to absolute path in policy.");
                return true;
            }

            return false;
        }

        private static bool IsFileBlacklistedDueToFilesize(this IPolicy policy, FileInfo fileinfo)
        {
            // A file exactly MaxFileSize bytes long is already excluded: with MaxFileSize 100, a
            // 100-byte file is blacklisted and a 99-byte file passes.
            if (fileinfo.Length >= policy.MaxFileSize)
            {
                logger.Debug(fileinfo.FullName + " is blacklisted due to max file size exceeded.");
                return true;
            }

            return false;
        }

        private static bool IsPathBlacklistedDueToSystem(this IPolicy policy, FileSystemInfo fileinfo)
        {
            if (policy.BlackListSystem)
            {
                // A drive root is never excluded by this rule: for C:\, GetPathRoot returns C:\,
                // equal to the full name, so only paths below a root count. The Hidden check below
                // applies the same exemption.
                if (fileinfo.Attributes.HasFlag(FileAttributes.System) && !Path.GetPathRoot(fileinfo.FullName).Equals(fileinfo.FullName))
                {
                    logger.DebugFormat("{0} is blacklisted due to system attribute", fileinfo.FullName);
                    return true;
                }
            }

            return false;
        }

        private static bool IsPathBlacklistedDueToHidden(this IPolicy policy, FileSystemInfo fileinfo)
        {

            if (policy.BlackListHidden)
            {
                if (fileinfo.Attributes.HasFlag(FileAttributes.Hidden) && !Path.GetPathRoot(fileinfo.FullName).Equals(fileinfo.FullName))
                {
                    logger.DebugFormat("{0} is blacklisted due to hidden attribute", fileinfo.FullName);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removable drives are excluded only when BlackListExternalDrives is set. A path whose
        /// root matches no drive is always excluded, as is a Network drive when BlackListNetwork is
        /// set. Any type other than Fixed, Network or Removable, such as CDRom or Ram, is excluded
        /// whatever the policy says.
        /// </summary>
        private static bool IsDriveTypeBlackListed(this IPolicy policy, FileSystemInfo fileinfo)
        {
            DriveInfo drive = GetDrive(fileinfo.FullName);

            if (drive != null && policy.BlackListExternalDrives)
            {
                if (drive.DriveType.Equals(DriveType.Removable))
                {
                    logger.DebugFormat("{0} is blacklisted due to blacklisted drive type (Removable).", fileinfo.FullName);
                    return true;
                }
            }

            // && binds tighter than ||, so a missing drive returns true on its own, and the
            // network flag matters only for a found drive. A UNC path such as \\server\share has a
            // root that matches no drive name and ends here.
            if ((drive == null) || policy.BlackListNetwork && drive.DriveType.Equals(DriveType.Network))
            {
                logger.DebugFormat("{0} is blacklisted due to blacklisted drive type (Network).", fileinfo.FullName);
                return true;
            }


            if (drive != null && !drive.DriveType.Equals(DriveType.Fixed) && !drive.DriveType.Equals(DriveType.Network) && !drive.DriveType.Equals(DriveType.Removable))
            {
                logger.DebugFormat("{0} is blacklisted due to drive type not beeing eather fixed, network or removable. Actual type: {1}", fileinfo.FullName, drive.DriveType.ToString());
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if this folder or file is root. IE "C:"
        /// </summary>
        /// <param name="path">Path to check</param>
        /// <returns>True if path is root else false</returns>
        private static bool IsRoot(string path)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(path);
            return dirInfo.Root.Name.Equals(dirInfo.FullName);
        }

        /// <summary>
        /// Finds the DriveInfo whose name equals the path's root, ignoring case, or returns null. A
        /// miss rereads the drive list once, so a drive attached after the first call can be found;
        /// the refreshed list is kept for later calls.
        /// </summary>
        private static DriveInfo GetDrive(string path)
        {
            DriveInfo drive = null;
            string rootName = Path.GetPathRoot(path);
            if (m_drives == null)
            {
                m_drives = DriveInfo.GetDrives();
            }

            // Drive names end with a backslash, for example "C:\", which matches what
            // Path.GetPathRoot returns for a local path, in either letter case.
            drive = m_drives.SingleOrDefault(d => d.Name.Equals(rootName, StringComparison.OrdinalIgnoreCase));

            if (drive == null)
            {
                m_drives = DriveInfo.GetDrives();
                drive = m_drives.SingleOrDefault(d => d.Name.Equals(rootName, StringComparison.OrdinalIgnoreCase));
            }

            return drive;
        }
    }

    /// <summary>
    /// Remembers the BlackListReason found for each directory path for as long as one instance is
    /// passed along. Keys use the Dictionary default comparison, so paths that differ only in case
    /// are separate entries.
    /// </summary>
    public class IsBlackListedCache
    {
        private Dictionary<string, BlackListReason> m_CachedPaths = new Dictionary<string, BlackListReason>();

        /// <summary>
        /// Throws ArgumentException if path is already stored.
        /// </summary>
        public void AddPath(string path, BlackListReason reason)
        {
            m_CachedPaths.Add(path, reason);
        }

        /// <summary>
        /// Gives a three-way answer. It returns null for an unknown path, with reason Unknown. It
        /// returns false when the stored reason is None, and true for any other stored reason.
        /// </summary>
        public bool? IsPathBlacklisted(string path, out BlackListReason reason)
        {
            if (m_CachedPaths.TryGetValue(path, out reason))
            {
                return reason != BlackListReason.None;
            }

            reason = BlackListReason.Unknown;
            return null;
        }
    }
}
