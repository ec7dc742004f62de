using log4net;
using Mellera.Api4.Wrapper.Services;
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Enumerators;
using Mellera.OnlineBackup.Common.Extensions;
using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.Common.Messaging;
using Mellera.OnlineBackup.Common.Messaging.Messages;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;

namespace Mellera.OnlineBackup.Core.Helpers
{
    /// <summary>
    /// Compares the backup set on disk with this client's files on the server and keeps the upload
    /// queue, the black list and the deserted-file list in step with the difference.
    /// </summary>
    public class BackupHelper
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IApplicationHelper m_ApplicationHelper;
        private readonly IBackupClientsService m_BackupClientsService;
        private readonly IInternalClientService m_InternalClientService;
        private readonly IUploadQueueDao m_UploadQueueDao;
        private readonly IBlackListDao m_BlackListDao;
        private readonly IDesertedFileListDao m_DesertedFileListDao;
        private readonly IMessageBus m_MessageBus;

        /// <summary>
        /// The message bus is optional: the background pass registers none.
        /// </summary>
        public BackupHelper(IApplicationHelper applicationHelper,
                            IBackupClientsService backupClientsService,
                            IInternalClientService internalClientService,
                            IUploadQueueDao uploadQueueDao,
                            IBlackListDao blackListDao,
                            IDesertedFileListDao desertedFileListDao,
                            IMessageBus messageBus = null)
        {
            if (applicationHelper == null) throw new ArgumentNullException(nameof(applicationHelper));
            if (backupClientsService == null) throw new ArgumentNullException(nameof(backupClientsService));
            if (internalClientService == null) throw new ArgumentNullException(nameof(internalClientService));
            if (uploadQueueDao == null) throw new ArgumentNullException(nameof(uploadQueueDao));
            if (blackListDao == null) throw new ArgumentNullException(nameof(blackListDao));
            if (desertedFileListDao == null) throw new ArgumentNullException(nameof(desertedFileListDao));

            m_ApplicationHelper = applicationHelper;
            m_BackupClientsService = backupClientsService;
            m_InternalClientService = internalClientService;
            m_UploadQueueDao = uploadQueueDao;
            m_BlackListDao = blackListDao;
            m_DesertedFileListDao = desertedFileListDao;
            m_MessageBus = messageBus;
        }

        /// <summary>
        /// Walks the backup set and queues every file or folder the server lacks or holds in
        /// another size or modification time; the items the policy keeps out replace the black
        /// list. Server items with no backed-up local counterpart join the deserted-file list with
        /// today's date (items already there keep theirs), and items that are back on disk or no
        /// longer on the server (deleted with the clean-backup wizard) leave it.
        /// </summary>
        public async Task BuildUploadQueueAsync(CancellationToken cancellationToken)
        {
            var backupSet = await m_ApplicationHelper.GetBackupSetAsync(cancellationToken);
            var policy = (await m_BackupClientsService.GetPolicyAsync(cancellationToken)).ToPolicy();

            var localFiles = await GetLocalFilesAsync(backupSet, policy, cancellationToken);
            var blackList = localFiles.Where(f => f.IsBlackListed()).ToList();
            var backedUp = localFiles.Where(f => !f.IsBlackListed()).ToList();

            var remoteFiles = await GetRemoteFilesAsync(backupSet, cancellationToken);

            // Windows paths, so case does not matter.
            var remoteByPath = new Dictionary<string, IResourceItem>(StringComparer.OrdinalIgnoreCase);
            foreach (var remoteFile in remoteFiles)
                remoteByPath[remoteFile.FullPath] = remoteFile;
            var localPaths = new HashSet<string>(backedUp.Select(f => f.FullPath), StringComparer.OrdinalIgnoreCase);

            var uploadQueue = backedUp.Where(f => IsNewOrChanged(f, remoteByPath)).ToList();

            // The folders above the backup set's roots hold the set on the server and are never
            // deserted.
            var deserted = remoteFiles
                .Where(r => !localPaths.Contains(r.FullPath) && !backupSet.IncludedPaths.Any(i => IsAncestor(r.FullPath, i.Path)))
                .ToList();

            bool isDesertedListChanged;
            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // A path already in the queue is replaced by its new entry.
                await m_UploadQueueDao.SaveAsync(uploadQueue, cancellationToken);

                await m_BlackListDao.EmptyQueueAsync(cancellationToken);
                await m_BlackListDao.SaveAsync(blackList, cancellationToken);

                var knownDeserted = (await m_DesertedFileListDao.GetAllAsync(cancellationToken)).ToList();
                var leaving = knownDeserted.Where(d => localPaths.Contains(d.FullPath) || !remoteByPath.ContainsKey(d.FullPath)).ToList();
                foreach (var item in leaving)
                    await m_DesertedFileListDao.DeleteAsync(item.Id, cancellationToken);

                var knownPaths = new HashSet<string>(knownDeserted.Select(d => d.FullPath), StringComparer.OrdinalIgnoreCase);
                var newDeserted = deserted
                    .Where(r => !knownPaths.Contains(r.FullPath))
                    .Select(r => new DesertedFileItem(r, DateTime.UtcNow))
                    .ToList();
                await m_DesertedFileListDao.SaveAsync(newDeserted, cancellationToken);

                isDesertedListChanged = leaving.Count > 0 || newDeserted.Count > 0;
                scope.Complete();
            }

            logger.InfoFormat("Scan done. Queued: {0}, blacklisted: {1}, deserted: {2}.", uploadQueue.Count, blackList.Count, deserted.Count);

            if (m_MessageBus != null)
            {
                m_MessageBus.OnBlackListChanged.Publish(new EmptyMessage());
                if (isDesertedListChanged)
                    m_MessageBus.OnDesertedFileListChanged.Publish(new EmptyMessage());
                if (uploadQueue.Count > 0)
                    m_MessageBus.OnUploadQueueChanged.Publish(new EmptyMessage());
            }
        }

        /// <summary>
        /// Every file and folder of the backup set, blacklisted ones included (marked with their
        /// reason). The walk runs on the thread pool.
        /// </summary>
        public Task<IEnumerable<IResourceItem>> GetLocalFilesAsync(IBackupSet backupSet, IPolicy policy, CancellationToken cancellationToken)
        {
            return Task.Run(() => new LocalFilesHelper(backupSet, policy, cancellationToken).GetLocalFiles(), cancellationToken);
        }

        /// <summary>
        /// The deserted-file list as resource items, for the delete wizard; entries no longer on
        /// the server (deleted since the last scan) are left out.
        /// </summary>
        public async Task<IEnumerable<IResourceItem>> GetDesertedFilesAsync(CancellationToken cancellationToken)
        {
            var backupSet = await m_ApplicationHelper.GetBackupSetAsync(cancellationToken);
            var remoteIds = new HashSet<Guid>((await GetRemoteFilesAsync(backupSet, cancellationToken)).Select(r => r.RemoteId));
            IEnumerable<IDesertedFileItem> items;
            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                items = await m_DesertedFileListDao.GetAllAsync(cancellationToken);
                scope.Complete();
            }

            return items.Where(i => remoteIds.Contains(i.RemoteId)).Select(i => (IResourceItem)new DesertedResourceItem(i)).ToList();
        }

        private async Task<IEnumerable<IResourceItem>> GetRemoteFilesAsync(IBackupSet backupSet, CancellationToken cancellationToken)
        {
            var client = await m_BackupClientsService.GetClientAsync(backupSet.LicenseId, cancellationToken);
            return (await m_InternalClientService.GetFileListAsync(client.FolderId, cancellationToken)).ToResourceItemList(cancellationToken);
        }

        private static bool IsNewOrChanged(IResourceItem localFile, IDictionary<string, IResourceItem> remoteByPath)
        {
            if (!remoteByPath.TryGetValue(localFile.FullPath, out var remoteFile))
                return true;

            if (localFile.Attributes.HasFlag(FileAttributes.Directory))
                return false;

            // The server keeps whole seconds.
            return remoteFile.Size != localFile.Size ||
                   !remoteFile.Modified.ToUniversalTime().EqualsToWithPrecision(localFile.Modified.ToUniversalTime(), "yyyy-MM-dd HH:mm:ss");
        }

        private static bool IsAncestor(string directory, string path)
        {
            var prefix = directory.EndsWith(Path.DirectorySeparatorChar.ToString()) ? directory : directory + Path.DirectorySeparatorChar;
            return path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }

        private class DesertedFileItem : IDesertedFileItem
        {
            public DesertedFileItem(IResourceItem remoteFile, DateTime detectedDate)
            {
                RemoteId = remoteFile.RemoteId;
                FullPath = remoteFile.FullPath;
                IsDirectory = remoteFile.Attributes.HasFlag(FileAttributes.Directory);
                Size = remoteFile.Size;
                DetectedDate = detectedDate;
            }

            public int Id => 0;
            public Guid RemoteId { get; private set; }
            public string FullPath { get; private set; }
            public bool IsDirectory { get; private set; }
            public long Size { get; private set; }
            public DateTime DetectedDate { get; private set; }
        }

        private class DesertedResourceItem : IResourceItem
        {
            public DesertedResourceItem(IDesertedFileItem item)
            {
                RemoteId = item.RemoteId;
                FullPath = item.FullPath;
                // A drive root ("C:\") is its own name.
                Name = Path.GetFileName(item.FullPath);
                if (string.IsNullOrEmpty(Name))
                    Name = item.FullPath;
                Attributes = item.IsDirectory ? FileAttributes.Directory : FileAttributes.Normal;
                Size = item.Size;
                Created = Modified = Accessed = item.DetectedDate;
            }

            public Guid RemoteId { get; private set; }
            public string FullPath { get; private set; }
            public string Name { get; private set; }
            public DateTime Created { get; private set; }
            public DateTime Modified { get; private set; }
            public DateTime Accessed { get; private set; }
            public FileAttributes Attributes { get; private set; }
            public long Size { get; private set; }
            public BlackListReason BlackListReason => BlackListReason.None;
        }
    }
}
