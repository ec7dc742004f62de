/*
 * Collects the local files and folders of one backup set into a map keyed by lower-cased,
 * normalized path, each entry a snapshot carrying a blacklist reason. GetLocalFiles takes each
 * distinct included path and asks the policy whether it is blacklisted. For an allowed directory
 * it hands off to GetFilesFromPath, which walks its files and then its subfolders recursively,
 * filtering each one by the backup set and the policy. Every item goes through AddToResult, which
 * keeps one entry per key and marks clashes instead of failing. The map is the shared state, so an
 * instance serves one call; the cancellation token is checked after each item at every level.
 */
using log4net;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Enumerators;
using Mellera.OnlineBackup.Common.Extensions;
using Mellera.OnlineBackup.Common.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Mellera.OnlineBackup.Core.Helpers
{
    /// <summary>
    /// Helper to local files in a specific backup set.
    /// For each instance create request are only allowed once.
    /// </summary>
    internal class LocalFilesHelper
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IBackupSet m_BackupSet;
        private readonly IPolicy m_Policy;
        /// <summary>
        /// Stays null until GetLocalFiles runs. Its being non-null is what marks the instance as
        /// used, and it is the map every method writes into.
        /// </summary>
        private IDictionary<string, IResourceItem> m_Result;
        private readonly CancellationToken m_CancellationToken;

        internal LocalFilesHelper(IBackupSet backupSet, IPolicy policy, CancellationToken cancellationToken)
        {
            this.m_BackupSet = backupSet;
            this.m_Policy = policy;
            this.m_CancellationToken = cancellationToken;
        }

        internal IEnumerable<IResourceItem> GetLocalFiles()
        {
            if (m_Result != null)
            {
                throw new ArgumentException("This instance has already been used.");
            }

            try
            {
                m_Result = new Dictionary<string, IResourceItem>();

                logger.DebugFormat("Get local files. Paths: {0}", m_BackupSet.GetBackupSetNodesAsReadableString());

                // One cache is shared by every policy check in this walk, recursive calls
                // included.
                IsBlackListedCache cache = new IsBlackListedCache();

                // Included paths with exactly the same string are taken once. Paths that differ
                // only by case both pass here and collide later in AddToResult.
                foreach (var item in m_BackupSet.IncludedPaths.GroupBy(i => i.Path).Select(i => i.First()).ToList())
                {
                    var path = item.Path;
                    // A bare drive such as "D:" names the current directory on that drive;
                    // appending the separator makes it the root "D:\".
                    if (path.EndsWith(":")) path += "\\";
                    DirectoryInfo directoryInfo = new DirectoryInfo(path);
                    if (directoryInfo.Exists)
                    {
                        BlackListReason blackListReason = BlackListReason.Unknown;

                        // A blacklisted root is recorded with its reason but not descended into,
                        // so nothing beneath it appears in the result.
                        if (m_Policy.IsDirectoryBlacklisted(directoryInfo, cache, out blackListReason))
                        {
                            AddToResult(GetResourceItem(directoryInfo, blackListReason));
                            continue;
                        }
                        else
                        {
                            GetFilesFromPath(directoryInfo, cache);
                        }
                    }
                    else if (File.Exists(path))
                    {
                        var fileInfo = new FileInfo(path);
                        BlackListReason blackListReason = BlackListReason.Unknown;
                        if (m_Policy.IsFileBlacklisted(fileInfo, cache, out blackListReason))
                        {
                            AddToResult(GetResourceItem(fileInfo, blackListReason));
                            continue;
                        }
                        else
                        {
                            AddToResult(GetResourceItem(fileInfo));
                        }
                    }
                    else
                    {
                        // A missing root is only logged; it adds nothing and does not stop the
                        // remaining roots.
                        logger.Info((item.IsDirectory ? "Directory" : "File") + " " + item.Path + ", selected as backup root could not be found.");
                    }

                    m_CancellationToken.ThrowIfCancellationRequested();
                }
            }
            catch (Exception)
            {
                // On any failure, cancellation included, the partial map is emptied before
                // rethrowing. It stays non-null, so the instance still cannot be used again.
                m_Result?.Clear();
                throw;
            }

            //returning IEnumerable requires using Linq which causes a small performance penalty because of enumerator.
            return m_Result.Values;
        }

        /// <summary>
        /// Adds a directory along with specified list of files to existing result.
        /// </summary>
        /// <param name="directoryInfo"></param>
        /// <param name="cache"></param>
        private void GetFilesFromPath(DirectoryInfo directoryInfo, IsBlackListedCache cache)
        {
            // Records the folder, then each of its files, then recurses into each subfolder, depth
            // first. Most per-item failures are turned into blacklisted entries so that the walk
            // goes on.
            try
            {
                // AddToResult returns false when this folder's key already exists, for example a
                // root nested inside another included root. In that case the folder is not walked
                // twice, and the existing entry has been marked DuplicatesFound.
                if (!AddToResult(GetResourceItem(directoryInfo))) return;

                foreach (var fileInfo in directoryInfo.EnumerateFiles())
                {
                    try
                    {
                        // Each file is checked against the backup set again, so an excluded file
                        // inside an included folder is skipped and gets no entry at all.
                        if (!m_BackupSet.IsPathIncludedInBackupset(fileInfo.FullName))
                        {
                            logger.DebugFormat("Excluded file: {0}", fileInfo.FullName);
                            continue;
                        }
                        else
                        {
                            BlackListReason blackListReason = BlackListReason.Unknown;
                            if (m_Policy.IsFileBlacklisted(fileInfo, cache, out blackListReason))
                            {
                                logger.DebugFormat("Blacklisted file: {0}", fileInfo.FullName);
                                AddToResult(GetResourceItem(fileInfo, blackListReason));
                                continue;
                            }
                            else
                            {
                                AddToResult(GetResourceItem(fileInfo));
                            }
                        }
                    }
                    catch (PathTooLongException ex)
                    {
                        // A file whose path is too long is still recorded, with
                        // PathIsWithinBlacklistedFolder as the reason. If even that fails, the
                        // file is only logged.
                        try
                        {
                            AddToResult(GetResourceItem(fileInfo, BlackListReason.PathIsWithinBlacklistedFolder));
                            logger.Info("Too long path. Blacklisted file: " + fileInfo.FullName);
                            logger.Debug(ex);
                        }
                        catch (Exception)
                        {
                            logger.Error("File path could not be collected on file with to long path.", ex);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Warn("Failed due to unknown reason to process file: " + fileInfo.FullName + ".", ex);
                        // An unexpected failure on one file marks only that file and lets the loop
                        // go on to its siblings; a file that cannot be read even so is left out.
                        try
                        {
                            AddToResult(GetResourceItem(fileInfo, BlackListReason.Unknown));
                        }
                        catch (Exception)
                        {
                            logger.Error("File could not be collected: " + fileInfo.FullName, ex);
                        }
                    }

                    m_CancellationToken.ThrowIfCancellationRequested();
                }

                // Subfolders are handled only after every file of this folder, each with the same
                // include and blacklist checks as the files.
                foreach (var childInfo in directoryInfo.EnumerateDirectories())
                {
                    try
                    {
                        if (!m_BackupSet.IsPathIncludedInBackupset(childInfo.FullName))
                        {
                            logger.DebugFormat("Excluded directory: {0}", childInfo.FullName);
                            continue;
                        }
                        else
                        {
                            BlackListReason blackListReason = BlackListReason.Unknown;
                            if (m_Policy.IsDirectoryBlacklisted(childInfo, cache, out blackListReason))
                            {
                                logger.DebugFormat("Blacklisted directory: {0}", childInfo.FullName);
                                AddToResult(GetResourceItem(childInfo, blackListReason));
                                continue;
                            }
                            else
                            {
                                GetFilesFromPath(childInfo, cache);
                            }
                        }
                    }
                    catch (PathTooLongException ex)
                    {
                        try
                        {
                            logger.Debug(ex);
                            AddToResult(GetResourceItem(childInfo, BlackListReason.PathIsWithinBlacklistedFolder));
                            logger.Info("Too long path. Blacklisted directory: " + childInfo.FullName);
                        }
                        catch (Exception)
                        {
                            logger.Error("Directory path could not be collected on file with to long path.", ex);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Warn("Failed due to unknown reason to recursively process directory: " + childInfo.FullName + ".", ex);
                        AddToResult(GetResourceItem(childInfo, BlackListReason.Unknown));
                    }

                    m_CancellationToken.ThrowIfCancellationRequested();
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                logger.Debug(ex);

                //Remove any blacklist entry from direcory that no longer exists.
                //When user does not have access to a folder it should block access to children aswell
                //This is a way to ensure that there will be no other entry of directory
                m_Result.Remove(directoryInfo.FullName);

                // This is reached when listing this folder is denied. Entries already recorded for
                // its files stay in the map, and the folder is added as AccessDenied. If its
                // NotBlackListed entry is still present, AddToResult lets this AccessDenied item
                // replace it.
                AddToResult(GetResourceItem(directoryInfo, BlackListReason.AccessDenied));

                logger.Info("Adding item as blackListed cause of UnauthorizedAccessException. Item: " + directoryInfo.FullName);
            }
            catch
            {
                // Any other failure is rethrown, either to the parent folder's per-child catch or,
                // for a root, to GetLocalFiles.
                logger.Warn("Failed to get files from folder: " + directoryInfo?.FullName);
                throw;
            }
        }

        /// <summary>
        /// Snapshots a directory with size 0. If reading its times throws
        /// ArgumentOutOfRangeException, the caller's reason is overridden with InvalidDateTime and
        /// all three times become DateTime.MinValue. Attributes are read outside the try, so a
        /// failure there reaches the caller.
        /// </summary>
        private IResourceItem GetResourceItem(DirectoryInfo directoryInfo, BlackListReason blackListReason = BlackListReason.NotBlackListed)
        {
            string name = directoryInfo.Name;
            DateTime created;
            DateTime modified;
            DateTime accessed;

            try
            {
                created = directoryInfo.CreationTimeUtc;
                modified = directoryInfo.LastWriteTimeUtc;
                accessed = directoryInfo.LastAccessTimeUtc;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                blackListReason = BlackListReason.InvalidDateTime;
                created = DateTime.MinValue;
                modified = DateTime.MinValue;
                accessed = DateTime.MinValue;

                logger.Error("Could not read dates from directoryinfo. Set item as blacklisted and seting date to Datetime.Min. File: " + name, ex);
            }

            FileAttributes attributes = directoryInfo.Attributes;
            return new ResourceItem(
                Path.Combine(directoryInfo.FullName),
                name,
                created,
                modified,
                accessed,
                attributes,
                0,
                blackListReason);
        }

        /// <summary>
        /// Works like the directory overload but records the file length. Length and Attributes are
        /// read outside the try, so a file that vanished or cannot be read throws to the caller's
        /// catch.
        /// </summary>
        private IResourceItem GetResourceItem(FileInfo fileInfo, BlackListReason blackListReason = BlackListReason.NotBlackListed)
        {
            string name = fileInfo.Name;
            DateTime created;
            DateTime modified;
            DateTime accessed;

            try
            {
                created = fileInfo.CreationTimeUtc;
                modified = fileInfo.LastWriteTimeUtc;
                accessed = fileInfo.LastAccessTimeUtc;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                blackListReason = BlackListReason.InvalidDateTime;
                created = DateTime.MinValue;
                modified = DateTime.MinValue;
                accessed = DateTime.MinValue;

                logger.Error("Could not read dates from fileinfo. Set item as blacklisted and seting date to Datetime.Min. File: " + name, ex);
            }

            FileAttributes attributes = fileInfo.Attributes;
            long size = fileInfo.Length;

            return new ResourceItem(
                Path.Combine(fileInfo.FullName),
                name,
                created,
                modified,
                accessed,
                attributes,
                size,
                blackListReason);
        }

        /// <summary>
        /// Adds an item under the key built from its lower-cased full path and returns true only
        /// when that key was new. On a clash the existing entry is kept and marked DuplicatesFound.
        /// The one exception is a new AccessDenied item, which replaces an existing NotBlackListed
        /// one. Example: "C:\Data" followed by "c:\data" gives the same lower-cased input, so the
        /// second call returns false and the first entry becomes DuplicatesFound.
        /// </summary>
        private bool AddToResult(IResourceItem resourceItem)
        {
            bool itemAdded = false;
            string normalizedKey = null;
            try
            {
                normalizedKey = PathCleaner.FixPath(resourceItem.FullPath.ToLower());
                m_Result.Add(normalizedKey, resourceItem);
                itemAdded = true;
            }
            catch (ArgumentException abex) when (normalizedKey != null && m_Result.Keys.Contains(normalizedKey))
            {
                // Key already added 
                logger.Debug($"Path \"{resourceItem.FullPath}\" is not unique.", abex);

                if (m_Result.TryGetValue(normalizedKey, out var existingIResourceItem))
                {
                    if (resourceItem.BlackListReason == BlackListReason.AccessDenied && existingIResourceItem.BlackListReason == BlackListReason.NotBlackListed)
                    {
                        //If previous file is not blacklisted but the other one is, override existing file with blacklisted file with more information about acces denied.
                        try
                        {
                            m_Result.Remove(normalizedKey);
                            m_Result.Add(normalizedKey, resourceItem);
                        }
                        catch (Exception e)
                        {
                            logger.Error(e);
                        }
                    }

                    else
                    {
                        try
                        {
                            m_Result.Remove(normalizedKey);
                            var markedItem = new ResourceItem(existingIResourceItem);
                            markedItem.BlackListReason = BlackListReason.DuplicatesFound;
                            m_Result.Add(normalizedKey, markedItem);
                        }
                        catch (Exception e)
                        {
                            logger.Error(e);
                        }
                    }
                }
            }
            catch (Exception ex) when (normalizedKey == null)
            {
                try
                {
                    normalizedKey = Guid.NewGuid().ToString("N");
                    var markedItem = new ResourceItem(resourceItem);
                    markedItem.BlackListReason = BlackListReason.PathNull;
                    m_Result.Add(normalizedKey, markedItem);
                }
                catch (Exception e)
                {
                    logger.Error("Failed to add ", e);
                    throw new ArgumentException($"Could not create key for path \"{resourceItem.FullPath}\".", ex);
                }
            }

            // Stays false both for duplicates and for the PathNull fallback, so GetFilesFromPath
            // never walks a folder stored under a random key.
            return itemAdded;
        }

        /// <summary>
        /// Inside this helper, the name ResourceItem refers to this nested class. All its values
        /// are fixed at construction except BlackListReason, whose public setter lets AddToResult
        /// mark a copy.
        /// </summary>
        private class ResourceItem : IResourceItem
        {
            public ResourceItem(
                string fullPath,
                string name,
                DateTime created,
                DateTime modified,
                DateTime accessed,
                FileAttributes attributes,
                long size,
                BlackListReason blackListReason)
            {

                // An access time at or before the file-time zero point falls back to the later of
                // the created and modified times. After a date read failure, all three times are
                // MinValue, so the access time is MinValue too.
                if (accessed <= DateTime.FromFileTimeUtc(0))
                {
                    accessed = created > modified ? created : modified;
                }

                RemoteId = Guid.Empty; //This value is set from files service when we have sent "ref"
                FullPath = fullPath;
                Name = name;
                Created = created;
                Modified = modified;
                Accessed = accessed;
                Attributes = attributes;
                Size = size;
                BlackListReason = blackListReason;
            }

            /// <summary>
            /// Copies every value, RemoteId and BlackListReason included, so a marked copy differs
            /// from the original only in the reason set afterwards.
            /// </summary>
            public ResourceItem(IResourceItem resourceItem)
            {
                RemoteId = resourceItem.RemoteId;
                FullPath = resourceItem.FullPath;
                Name = resourceItem.Name;
                Created = resourceItem.Created;
                Modified = resourceItem.Modified;
                Accessed = resourceItem.Accessed;
                Attributes = resourceItem.Attributes;
                Size = resourceItem.Size;
                BlackListReason = resourceItem.BlackListReason;
            }

            public Guid RemoteId { get; private set; }
            public DateTime Accessed { get; private set; }
            public FileAttributes Attributes { get; private set; }
            public DateTime Created { get; private set; }
            public string FullPath { get; private set; }
            public DateTime Modified { get; private set; }
            public string Name { get; private set; }
            public long Size { get; private set; }
            public BlackListReason BlackListReason { get; set; }

            public override string ToString()
            {
                return FullPath;
            }
        }
    }
}
