/*
 * Removes from the server the copies of files that were recorded in the deserted list longer ago
 * than the automatic delete quarantine. GetExpiredDeleteItemsAsync reads the delete settings
 * through the application helper and returns the deserted items whose quarantine ended before the
 * backup set's last scan. DeleteFilesOnServerAsync takes such a list and deletes on the server
 * each item that is missing locally, blacklisted or outside the backup set. Each deletion is then
 * written to the transfer history, and the item is removed from the deserted list, both in one
 * transaction.
 */
using Mellera.Api4.Wrapper.Exceptions;
using Mellera.Api4.Wrapper.Services;
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.Common.Messaging;
using Mellera.OnlineBackup.Common.Extensions;
using log4net;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using System.IO;

namespace Mellera.OnlineBackup.Core.Helpers
{
    internal class DeleteHelper
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IFilesService m_FilesService;
        private readonly IMessageBus m_MessageBus;
        private readonly IApplicationHelper m_ApplicationHelper;
        private IBackupSet m_BackupSet;
        private IPolicy m_Policy;
        private IDesertedFileListDao m_DesertedFileListDao;
        private ITransferHistoryDao m_TransferHistoryDao;

        public DeleteHelper(
            IBackupSet backupSet, 
            IPolicy policy, 
            IDesertedFileListDao desertedFileListDao, 
            ITransferHistoryDao transferHistoryDao, 
            IApplicationHelper applicationHelper,
            IFilesService filesService,
            IMessageBus bus = null)
        {
            m_BackupSet = backupSet;
            m_Policy = policy;
            m_DesertedFileListDao = desertedFileListDao;
            m_TransferHistoryDao = transferHistoryDao;
            m_MessageBus = bus;
            m_ApplicationHelper = applicationHelper;
            m_FilesService = filesService;
        }

        internal async Task<IEnumerable<IDesertedFileItem>> GetExpiredDeleteItemsAsync(CancellationToken cancellationToken)
        {
            // Should we be running this at all?
            if (!await m_ApplicationHelper.GetIsAutomaticDeleteActiveAsync(m_Policy, cancellationToken))
            {
                // When automatic delete is off the result is an empty list, not null, so the
                // delete loop simply does nothing.
                return new List<IDesertedFileItem>();
            }

            // The setting is used as a number of days added to each item's detected date.
            int deleteQuarantineDays = await m_ApplicationHelper.GetSelectedAutomaticDeleteSettingAsync(m_Policy, cancellationToken);

            IEnumerable<IDesertedFileItem> allDesertedItems;
            // TransactionScopeAsyncFlowOption.Enabled lets the ambient transaction follow the
            // await; without it the scope would not cover the continuation after GetAllAsync.
            using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                allDesertedItems = await m_DesertedFileListDao.GetAllAsync(cancellationToken);
                scope.Complete();
            }

            // Where is lazy, so LastScan is read each time the result is enumerated, not now.
            // Example: with a 7-day quarantine, an item detected 10 days before the last scan ends
            // its quarantine 3 days before it and is returned. One detected exactly 7 days before
            // is not returned, because the test is strictly less than.
            return allDesertedItems
                .Where(d => d.DetectedDate.AddDays(deleteQuarantineDays) < m_BackupSet.LastScan);
        }

        internal async Task DeleteFilesOnServerAsync(IEnumerable<IDesertedFileItem> expiredDeleteItems, CancellationToken cancellationToken)
        {
            // Sorting in descending order puts a path before any path that is its prefix, for
            // example C:\a\b before C:\a, so a directory's contents are handled before the
            // directory itself.
            var optimizeDeleteList = OptimizeDeleteList(expiredDeleteItems);

            foreach (var item in optimizeDeleteList)
            {
                // An item that still exists, is allowed by the policy and is in the backup set is
                // skipped and stays in the deserted list for a later run.
                if(!PathExists(item.FullPath) || m_Policy.IsPathBlacklisted(item.FullPath) || !m_BackupSet.IsPathIncludedInBackupset(item.FullPath))
                {
                    logger.Info($"Deleting file (id:{item.RemoteId}) on server. Path: {item.FullPath}");
                    //Delete file on server..
                    try
                    {
                        await m_FilesService.DeletePathAsync(item.RemoteId, cancellationToken);
                    }
                    catch (ApiException ex) when (ex.StatusCode == StatusCode.ItemNotFound)
                    {
                        logger.Info($"File not found. Accepting error as a success. Id: {item.RemoteId}");
                    }

                    // CancellationToken.None makes sure that, once the server copy is gone, the
                    // local record is written even if cancellation has been requested, so the
                    // deserted list does not keep an item the server no longer has.
                    await UpdateItemAsDeleted(item, CancellationToken.None);
                }
                else
                {
                    logger.InfoFormat("Skipping delete. File is both in backup set, exsists on disk and not blacklisted. Path {0}", item.FullPath);
                }

                // Cancellation is checked only after each item is finished, so an item is never
                // left deleted on the server but not recorded.
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        private bool PathExists(string path)
        {
            if(File.Exists(path))
            {
                return true;
            }
            if (Directory.Exists(path))
            {
                return true;
            }

            return false;
        }

        private IEnumerable<IDesertedFileItem> OptimizeDeleteList(IEnumerable<IDesertedFileItem> items)
        {
            return items
                .OrderByDescending(i => i.FullPath);
        }

        /// <summary>
        /// Both writes run under one ambient transaction that commits only when Complete is
        /// reached; an exception in either write skips Complete.
        /// </summary>
        private async Task UpdateItemAsDeleted(IDesertedFileItem item, CancellationToken cancellationToken)
        {
            //Add to transfer history..
            UploadHistoryItem uploadHistoryItem = new UploadHistoryItem(item);

            // and to the transferhistory.
            using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                await m_TransferHistoryDao.SaveAsync(uploadHistoryItem, cancellationToken);
                await m_DesertedFileListDao.DeleteAsync(item.Id, cancellationToken);
                scope.Complete();
            }
        }

        /// <summary>
        /// A transfer history entry of type Delete, built from a deserted item, that records its
        /// path, kind and size.
        /// </summary>
        private class UploadHistoryItem : ITransferHistoryItem
        {
            public int Id { get; private set; }

            public string FullPath { get; private set; }

            public bool IsDirectory { get; private set; }

            public long Size { get; private set; }

            public System.DateTime Time { get; private set; }

            public TransferHistoryItemType Type { get; private set; }

            public UploadHistoryItem(IDesertedFileItem item)
            {
                Id = 0;
                FullPath = item.FullPath;
                IsDirectory = item.IsDirectory;
                Size = item.Size;
                // The time recorded is the local time of the deletion, not the item's detected
                // date.
                Time = System.DateTime.Now;
                Type = TransferHistoryItemType.Delete;
            }
        }
    }
}
