/*
 * Runs one automatic-delete pass as a Quartz job. When the policy-based automatic-delete setting
 * is on and the upload queue is empty, it builds a DeleteHelper for the current backup set and
 * policy, collects the expired items and deletes them on the server. If either condition fails,
 * the run ends with only a log line. Exceptions are converted and not rethrown, and on every path,
 * early returns included, the finally block clears IsWorking and publishes a delete-job-ended
 * message with the error or null.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using log4net;

using Quartz;

using Mellera.Api4.Wrapper.Services;

using Mellera.OnlineBackup.Common.Extensions;
using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.Common.Exceptions;
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Messaging;
using Mellera.OnlineBackup.Common.Messaging.Messages;

using Mellera.OnlineBackup.Core.Helpers;

namespace Mellera.OnlineBackup.Core.Managers.Impl
{
    public class DeleteJob : IDeleteJob
    {
        #region logger
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Class Member Declarations

        private readonly IApplicationHelper m_ApplicationHelper;

        private readonly IDesertedFileListDao m_DesertedFileListDao;
        private readonly ITransferHistoryDao m_TransferHistoryDao;
        private readonly IUploadQueueDao m_UploadQueueDao;

        private readonly IFilesService m_FilesService;
        private readonly IBackupClientsService m_BackupClientsService;

        private readonly IMessageBus m_MessageBus;

        /// <summary>
        /// Created anew for each run that reaches the delete step, bound to that run's backup set
        /// and policy.
        /// </summary>
        private DeleteHelper m_DeleteHelper;
        private bool m_IsWorking;
        #endregion

        /// <summary>
        /// Publishes a state-changed message only when the value actually changes, so runs that
        /// stop before the delete step produce no state message.
        /// </summary>
        public bool IsWorking
        {
            get { return m_IsWorking; }
            private set
            {
                if (m_IsWorking != value)
                {
                    m_IsWorking = value;

                    if (m_MessageBus != null)
                        m_MessageBus.OnManagerStateChanged.Publish(
                            new ManagerStateChangedMessage(ManagerType.DeleteManager));
                }
            }
        }

        #region Class Constructors

        public DeleteJob(IDesertedFileListDao desertedFilesDao,
                         ITransferHistoryDao transferHistoryDao,
                         IUploadQueueDao uploadQueueDao,
                         IApplicationHelper applicationHelper,
                         IBackupClientsService backupClientsService,
                         IFilesService filesService,
                         IMessageBus messageBus)
        {
            if (desertedFilesDao == null) throw new ArgumentNullException("desertedFilesDao");
            if (transferHistoryDao == null) throw new ArgumentNullException("transferHistoryDao");
            if (uploadQueueDao == null) throw new ArgumentNullException("uploadQueueDao");
            if (applicationHelper == null) throw new ArgumentNullException("applicationHelper");
            if (filesService == null) throw new ArgumentNullException("filesService");
            if (backupClientsService == null) throw new ArgumentNullException("backupClientsService");
            if (messageBus == null) throw new ArgumentNullException("messageBus");

            m_DesertedFileListDao = desertedFilesDao;
            m_TransferHistoryDao = transferHistoryDao;
            m_UploadQueueDao = uploadQueueDao;
            m_ApplicationHelper = applicationHelper;
            m_FilesService = filesService;
            m_BackupClientsService = backupClientsService;
            m_MessageBus = messageBus;
        }
        #endregion

        #region Class Methods

        /// <summary>
        /// The backup set and policy are read before the checks because both the automatic-delete
        /// check and the DeleteHelper need them.
        /// </summary>
        public async Task Execute(IJobExecutionContext context)
        {
            DeleteManagerException error = null;

            try
            {
                var cancellationToken = context.CancellationToken;

                var backupSet = await m_ApplicationHelper.GetBackupSetAsync(cancellationToken);
                var policy = m_BackupClientsService.GetPolicy(cancellationToken);

                var isAutomaticActive = await m_ApplicationHelper.GetIsAutomaticDeleteActiveAsync(policy, cancellationToken);

                // Returning here still runs the finally block, so a delete-ended message with a
                // null error is published even though nothing was deleted.
                if (isAutomaticActive == false)
                {
                    logger.Info("Automatic delete is turned off. Delete job aborted..");
                    return;
                }

                // Deleting waits until all pending uploads are done: one queued item is enough to
                // skip the whole run.
                if (await IsUploadQueueEmptyAsync(cancellationToken))
                {
                    IsWorking = true;

                    m_DeleteHelper = new DeleteHelper(backupSet,
                                                      policy,
                                                      m_DesertedFileListDao,
                                                      m_TransferHistoryDao,
                                                      m_ApplicationHelper,
                                                      m_FilesService,
                                                      m_MessageBus);

                    // The expired items are collected into a list before deleting, so the deletion
                    // works on a fixed set.
                    var items = (await m_DeleteHelper.GetExpiredDeleteItemsAsync(cancellationToken)).ToList();

                    await m_DeleteHelper.DeleteFilesOnServerAsync(items, cancellationToken);

                    logger.Info("Delete job executed successfuly.");
                }
                else
                {
                    logger.Info("Aborting delete job because items in upload queue.");
                }
            }
            catch (Exception ex)
            {
                error = DeleteManagerExceptionHelper.Convert(ex);
            }
            finally
            {
                IsWorking = false;

                if (m_MessageBus != null)
                    m_MessageBus.OnDeleteJobEnded.Publish(
                        new DeleteJobEndedMessage(error));
            }
        }

        /// <summary>
        /// Counts the queue inside a transaction that follows the awaits. Any count of zero or
        /// below counts as empty; Complete is called before returning so the read commits.
        /// </summary>
        private async Task<bool> IsUploadQueueEmptyAsync(System.Threading.CancellationToken cancellationToken)
        {
            using (var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeAsyncFlowOption.Enabled))
            {
                var count = await m_UploadQueueDao.CountAsync(cancellationToken);
                scope.Complete();
                return count <= 0;
            }
        }
        #endregion
    }
}
