/*
 * Runs one scheduled backup scan as a Quartz job. It marks the backup set as Scanning, has the
 * backup helper build the upload queue, then records the final status as Ok or
 * MissingBackupSetNode depending on the server policy. Each status change is a read-copy-write of
 * the backup set inside a transaction, using the nested BackupSet copy. Failures set the status to
 * Error, while an Aborted manager exception leaves the stored status as it was. In every case the
 * finally block clears IsWorking and publishes a scan-ended message carrying the converted error,
 * or null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using System.Transactions;

using log4net;

using Quartz;

using Mellera.Api4.Wrapper.Services;

using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.Common.Exceptions;
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Messaging;
using Mellera.OnlineBackup.Common.Messaging.Messages;
using Mellera.OnlineBackup.Common.Extensions;

using Mellera.OnlineBackup.Core.PubSub;
using Mellera.OnlineBackup.Core.Settings;
using Mellera.OnlineBackup.Core.Helpers;

namespace Mellera.OnlineBackup.Core.Managers.Impl
{
    /// <summary>
    /// Quartz does not start a second run of a job with the same key while one is still executing,
    /// so two scans never overlap on the same job.
    /// </summary>
    [DisallowConcurrentExecution]
    public class BackupJob : IBackupJob
    {
        #region logger
        private static readonly ILog logger = 
      LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Class members declarations
        private readonly IBackupClientsService m_BackupClientsService;

        private readonly IMessageBus m_MessageBus;

        private readonly IApplicationHelper m_ApplicationHelper;

        private readonly IDesertedFileListDao m_DesertedFilesDao;
        private readonly IUploadQueueDao m_UploadQueueDao;
        private readonly IBlackListDao m_BlackListDao;

        /// <summary>
        /// Backing field for IsWorking; true only between the start of Execute and its finally
        /// block.
        /// </summary>
        private bool m_IsWorking;

        private BackupHelper m_BackupHelper;
        #endregion

        /// <summary>
        /// BackupManager.IsWorking reads this flag from the running job instance. Unlike DeleteJob,
        /// the setter publishes a state-changed message on every assignment, even when the value
        /// does not change.
        /// </summary>
        public bool IsWorking
        {
            get { return m_IsWorking; }
            private set
            {
                m_IsWorking = value;

                if (m_MessageBus != null)
                    m_MessageBus.OnManagerStateChanged.Publish(
                        new ManagerStateChangedMessage(ManagerType.BackupManager));
            }
        }

        #region Class constructors
        /// <summary>
        /// create an instance of BackupJob with the given backup client service and application helper
        /// </summary>
        /// <param name="backupClientsService">backupClientsService</param>
        /// <param name="applicationHelper">applicationHelper</param>
        /// <param name="desertedFileListDao"></param>
        /// <param name="uploadQueueDao"></param>
        /// <param name="blackListDao"></param>
        /// <param name="messageBus"></param>
        public BackupJob(IBackupClientsService backupClientsService,
                        IApplicationHelper applicationHelper,
                        IDesertedFileListDao desertedFileListDao,
                        IUploadQueueDao uploadQueueDao,
                        IBlackListDao blackListDao,
                        BackupHelper backupHelper,
                        IMessageBus messageBus)
        {
            if (backupClientsService == null) throw new ArgumentNullException("backupClientsService");
            if (applicationHelper == null) throw new ArgumentNullException("applicationHelper");
            if (desertedFileListDao == null) throw new ArgumentNullException("desertedFileListDao");
            if (uploadQueueDao == null) throw new ArgumentNullException("uploadQueueDao");
            if (blackListDao == null) throw new ArgumentNullException("blackListDao");
            if (backupHelper == null) throw new ArgumentNullException("backupHelper");
            if (messageBus == null) throw new ArgumentNullException("messageBus");

            m_BackupClientsService = backupClientsService;
            m_ApplicationHelper = applicationHelper;
            m_DesertedFilesDao = desertedFileListDao;
            m_UploadQueueDao = uploadQueueDao;
            m_BlackListDao = blackListDao;
            m_BackupHelper = backupHelper;
            m_MessageBus = messageBus;
        }
        #endregion

        #region Class methods
        /// <summary>
        /// Quartz passes its cancellation token in the context; BackupManager.AbortBackupJob
        /// interrupts the job, which signals that token and stops the run at the next cancellation
        /// check.
        /// </summary>
        public async Task Execute(IJobExecutionContext context)
        {
            BackupManagerException error = null;
            try
            {
                logger.Info("Starting scheduled job");
                IsWorking = true;
                CancellationToken cancellationToken = context.CancellationToken;

                // The Scanning status is written first. If the run ends without a final write, as
                // on an Aborted exception, it stays Scanning, and
                // BackupManager.IsScanNeededNowAsync treats that as a reason to rescan on the next
                // start.
                await UpdateBackupSetLastStatus(LastStatus.Scanning, cancellationToken);

                // The checks before and after building the queue throw OperationCanceledException.
                // That exception lands in the general catch below, so the status becomes Error.
                cancellationToken.ThrowIfCancellationRequested();

                await m_BackupHelper.BuildUploadQueueAsync(cancellationToken);


                cancellationToken.ThrowIfCancellationRequested();

                var backupSet = await m_ApplicationHelper.GetBackupSetAsync(cancellationToken);

                var policy = m_BackupClientsService.GetPolicy(cancellationToken);
                LastStatus newStatus;

                // Example: if the policy requires nodes that the backup set lacks, the final
                // status is MissingBackupSetNode even though the queue was built without error.
                if (backupSet.HasMissingBackupSetNodes(policy))
                    newStatus = LastStatus.MissingBackupSetNode;
                else
                    newStatus = LastStatus.Ok;

                await UpdateBackupSetLastStatus(newStatus, cancellationToken);
            }

            catch (BackupManagerException ex)
            {
                // An aborted run returns with error still null. The finally block therefore logs a
                // normal finish and publishes a scan-ended message with no error.
                if (ex.StatusCode == BackupManagerExceptionStatusCode.Aborted)
                {
                    logger.Debug("Aborted", ex);
                    return;
                }

                error = BackupManagerExceptionHelper.Convert(ex);
                // Called without the job's token, so the write uses a default token that is never
                // cancelled and the Error status is stored even after cancellation.
                await UpdateBackupSetLastStatus(LastStatus.Error);
                return;
                
            }
            catch (Exception ex)
            {
                // Any other exception, cancellation included, is converted to a
                // BackupManagerException and recorded as Error; nothing is rethrown to Quartz.
                error = BackupManagerExceptionHelper.Convert(ex);
                await UpdateBackupSetLastStatus(LastStatus.Error);
                return;
            }
            finally
            {
                // Runs after the returns in both catch blocks, so the flag reset and the end
                // message happen on every path.
                if (error == null)
                    logger.Info("Finished scheduled job");
                else
                    logger.Info("Finished scheduled job with errors.");
                        
                m_BackupHelper = null;
                IsWorking = false;

                if (m_MessageBus != null)
                    m_MessageBus.OnBackupScanEnded.Publish(
                        new BackupScanEndedMessage(error));
            }
        }


        /// <summary>
        /// Reads the current backup set, copies it with the new status and the local time as
        /// LastScan, and writes it back. TransactionScopeAsyncFlowOption.Enabled lets the ambient
        /// transaction follow the awaits. If a call throws before Complete, disposing the scope
        /// rolls the write back.
        /// </summary>
        private async Task UpdateBackupSetLastStatus(LastStatus status, CancellationToken cancellationToken = new CancellationToken())
        {
            using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // The copy is needed because the LastStatus and LastScan setters live on the
                // nested BackupSet type, not on the stored set.
                BackupSet newBackupSet = new BackupSet(await m_ApplicationHelper.GetBackupSetAsync(cancellationToken));

                newBackupSet.LastStatus = status;
                newBackupSet.LastScan = DateTime.Now;

                await m_ApplicationHelper.SetBackupSetAsync(newBackupSet, cancellationToken);

                scope.Complete();
            }
        }
        #endregion

        /// <summary>
        /// Holds a copy of an IBackupSet with settable LastStatus and LastScan; the other values
        /// are taken over as they are, and the path lists keep the same enumerable references.
        /// </summary>
        class BackupSet : IBackupSet
        {
            public int Id { get; private set; }
            public Guid LicenseId { get; private set; }
            public string Name { get; private set; }
            public IEnumerable<IBackupSetItem> IncludedPaths { get; private set; }
            public IEnumerable<IBackupSetItem> ExcludedPaths { get; private set; }
            public LastStatus LastStatus { get; set; }
            public DateTime LastScan { get; set; }

            public BackupSet(IBackupSet backupSet)
            {
                Id = backupSet.Id;
                LicenseId = backupSet.LicenseId;
                Name = backupSet.Name;
                IncludedPaths = backupSet.IncludedPaths;
                ExcludedPaths = backupSet.ExcludedPaths;
                LastStatus = backupSet.LastStatus;
                LastScan = backupSet.LastScan;
            }
        }

    }
}
