/*
 * Uploads queued local files and folders to the online backup account one item at a time, in runs
 * started by StartAsync or by each upload-queue change message. DoWork takes items through
 * GetNextResourceItem, which prefers paths that have a stored resumable upload. Folders are
 * created remotely through MakeDirectory and FindOrCreateParent, and files go through
 * UploadFileAsync in CHUNK_SIZE pieces over a throttled, progress-reporting stream. Depending on
 * the error, a failed item goes back to the queue or to the failed list, and each success is
 * written to transfer history. Progress events pass through a private channel on a fiber, which
 * forwards the latest one in each 200 ms window as queue statistics on the message bus.
 */
using Retlang.Channels;
using Retlang.Fibers;
using Mellera.Api4.Wrapper.Entities;
using Mellera.Api4.Wrapper.Exceptions;
using Mellera.Api4.Wrapper.Services;
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Exceptions;
using Mellera.OnlineBackup.Common.Exceptions.Extensions;
using Mellera.OnlineBackup.Common.Extensions;
using Mellera.OnlineBackup.Common.Helpers;
using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.Common.Messaging;
using Mellera.OnlineBackup.Common.Messaging.Messages;
using Mellera.OnlineBackup.Common.Utils.Throttling;
using Mellera.OnlineBackup.Core.Entities;
using Mellera.OnlineBackup.Core.Extensions;
using Mellera.OnlineBackup.Core.Helpers;
using Mellera.OnlineBackup.Core.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;

namespace Mellera.OnlineBackup.Core.Managers.Impl
{
    public class UploadManager : IUploadManager, IManager, IDisposable
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // ReSharper disable InconsistentNaming
        private const int CHUNK_SIZE = 5000000; // 5MB chunk
        // ReSharper restore InconsistentNaming
        #region Private members

        private readonly IUploadService m_UploadService;
        private readonly IBackupClientsService m_BackupClientsService;
        private readonly IFilesService m_FileService;
        private readonly IUploadQueueDao m_UploadQueueDao;
        private readonly IResumableUploadDao m_ResumableUploadDao;
        private readonly ITransferHistoryDao m_TransferHistoryDao;
        private readonly IApplicationHelper m_ApplicationHelper;
        private readonly IMessageBus m_MessageBus;
        private readonly IFiber m_Fiber;

        /// <summary>
        /// Exists only while a run is in progress: DoWork's using block creates it and its finally
        /// sets it back to null, so StopAsync and Cleanup can only cancel a live run.
        /// </summary>
        private CancellationTokenSource m_CancellationTokenSource;
        /// <summary>
        /// Root folder of this client's account, fetched at the start of each run;
        /// FindOrCreateParent throws while it is still Guid.Empty, so no folder can be created
        /// before DoWork has set it.
        /// </summary>
        private Guid m_RootFolderId;
        /// <summary>
        /// When true, GetNextResourceItemFromDatabase takes the smallest queued item instead of the
        /// first; set after the first insufficient-storage response for a file in a run and cleared
        /// at the start of the next run.
        /// </summary>
        private bool m_IsInsufficientStorageStateActive;
        private WorkingState m_WorkingState;
        // Set by every DoWork call; a run that ends finding it set runs again (see DoWork).
        private int m_IsWorkRequested;
        /// <summary>
        /// Held only while DoWork checks for Idle and moves to Starting, so two concurrent calls
        /// cannot both begin a run.
        /// </summary>
        private readonly object m_WorkLock = new object();
        /// <summary>
        /// Carries per-file progress from the upload stream and from MakeDirectory to
        /// OnTransferProgress on m_Fiber.
        /// </summary>
        private IChannel<UploadTransferProgressMessage> OnUploadFileTransferProgress { get; set; }

        #endregion

        #region Properties
        public WorkingState WorkingState
        {
            get => m_WorkingState;
            // Publishes a state-change message only when the value actually changes, so the
            // repeated Working assignments made before each item do not send repeated messages.
            private set
            {
                if (m_WorkingState != value)
                {
                    m_WorkingState = value;

                    m_MessageBus?.OnManagerStateChanged.Publish(new ManagerStateChangedMessage(ManagerType.Upload));
                }
            }
        }
        #endregion

        #region Private classes
        /// <summary>
        /// Resumable upload held in memory; Id 0 marks one that is not stored in the database, and
        /// UploadFileAsync uses this to choose between deleting a stored record and aborting the
        /// upload on the server.
        /// </summary>
        private class ResumableUpload : IResumableUpload
        {
            #region IResumableUpload implementation
            public int Id { get; private set; }

            public string FullPath { get; set; }

            public Uri UploadUri { get; set; }

            public long Progress { get; set; }

            public DateTime ModifyDate { get; set; }
            #endregion

            /// <summary>
            /// Starts at progress 0 and keeps the file's modify time, which
            /// GetOngoingResumableUpload later compares with the file on disk to detect a changed
            /// file.
            /// </summary>
            public ResumableUpload(IResourceItem resourceItem, Uri uploadUri)
            {
                Id = 0; //0 - Id not available
                FullPath = resourceItem.FullPath;
                UploadUri = uploadUri;
                Progress = 0;
                ModifyDate = resourceItem.Modified;
            }

            /// <summary>
            /// Copies every field from another IResumableUpload, keeping its database Id.
            /// </summary>
            public ResumableUpload(IResumableUpload resumableUpload)
            {
                Id = resumableUpload.Id;
                FullPath = resumableUpload.FullPath;
                UploadUri = resumableUpload.UploadUri;
                Progress = resumableUpload.Progress;
                ModifyDate = resumableUpload.ModifyDate;
            }
        }

        /// <summary>
        /// History row written for each item that DoWork counts as uploaded; Time is the local time
        /// when the row is built, and IsDirectory comes from the Directory attribute.
        /// </summary>
        private class UploadHistoryItem : ITransferHistoryItem
        {
            #region ITransferHistoryItem implementation
            public int Id { get; private set; }

            public string FullPath { get; private set; }

            public bool IsDirectory { get; private set; }

            public long Size { get; private set; }

            public DateTime Time { get; private set; }

            public TransferHistoryItemType Type { get; private set; }
            #endregion

            public UploadHistoryItem(IResourceItem resourceItem)
            {
                Id = 0; //0 - Id not available
                FullPath = resourceItem.FullPath;
                IsDirectory = resourceItem.Attributes.HasFlag(FileAttributes.Directory);
                Size = resourceItem.Size;
                Time = DateTime.Now;
                Type = TransferHistoryItemType.Upload;
            }
        }

        /// <summary>
        /// Payload for the private progress channel; the values are bytes for files, while
        /// MakeDirectory sends 1 of 1 for a folder.
        /// </summary>
        private class UploadTransferProgressMessage
        {
            public string FilePath { get; private set; }

            public long TransferredFileData { get; private set; }

            public long TotalFileSize { get; private set; }

            public UploadTransferProgressMessage(string filePath, long transferredFileData, long totalFileSize)
            {
                FilePath = filePath;
                TransferredFileData = transferredFileData;
                TotalFileSize = totalFileSize;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Only messageBus may be null; every use of the bus below is null-conditional, so without
        /// a bus the manager still uploads but publishes nothing and receives no queue-change
        /// messages.
        /// </summary>
        public UploadManager(IApplicationHelper applicationHelper, IUploadService uploadService, IBackupClientsService backupClientsService, IFilesService filesService, IUploadQueueDao uploadQueueDao, IResumableUploadDao resumableUploadDao, ITransferHistoryDao transferHistoryDao, IMessageBus messageBus = null)
        {
            if (applicationHelper == null)
            {
                throw new ArgumentNullException(nameof(applicationHelper));
            }
            if (uploadService == null)
            {
                throw new ArgumentNullException(nameof(uploadService));
            }
            if (backupClientsService == null)
            {
                throw new ArgumentNullException(nameof(backupClientsService));
            }
            if (filesService == null)
            {
                throw new ArgumentNullException(nameof(filesService));
            }
            if (uploadQueueDao == null)
            {
                throw new ArgumentNullException(nameof(uploadQueueDao));
            }
            if (resumableUploadDao == null)
            {
                throw new ArgumentNullException(nameof(resumableUploadDao));
            }
            if (transferHistoryDao == null)
            {
                throw new ArgumentNullException(nameof(transferHistoryDao));
            }

            m_ApplicationHelper = applicationHelper;
            m_UploadService = uploadService;
            m_BackupClientsService = backupClientsService;
            m_FileService = filesService;
            m_UploadQueueDao = uploadQueueDao;
            m_ResumableUploadDao = resumableUploadDao;
            m_TransferHistoryDao = transferHistoryDao;

            m_MessageBus = messageBus;

            // The fiber must be started and the channel created before the subscriptions below,
            // which deliver on this fiber.
            m_Fiber = new PoolFiber();

            m_Fiber.Start();

            OnUploadFileTransferProgress = new Channel<UploadTransferProgressMessage>();
            // SubscribeToLast hands OnTransferProgress only the newest progress message in each
            // 200 ms window, so a fast stream of read progress becomes at most one statistics
            // update per window.
            OnUploadFileTransferProgress.SubscribeToLast(m_Fiber, OnTransferProgress, 200);

            // Each upload-queue change starts a run; DoWork itself decides whether a run is
            // already going.
            m_MessageBus?.OnUploadQueueChanged.Subscribe(m_Fiber, OnUploadQueueChanged);
        }
        #endregion

        #region Public interface
        /// <summary>
        /// Starts a run on a pool task without awaiting it and returns at once; the
        /// cancellationToken argument is not passed on, so a run is stopped only through StopAsync
        /// or Cleanup.
        /// </summary>
        public Task StartAsync(CancellationToken cancellationToken)
        {
            Task.Factory.StartNew(() => DoWork());

            return Task.FromResult(true);
        }

        /// <summary>
        /// Cancels the current run, if there is one; the run then requeues the item in progress and
        /// ends through DoWork's catch and finally blocks.
        /// </summary>
        public Task StopAsync(CancellationToken cancellationToken)
        {
            try
            {
                m_CancellationTokenSource?.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // The run has just ended and disposed its source; there is nothing to cancel.
            }

            return Task.FromResult(true);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Runs until the queue is empty or an exception ends the run; the uploaded count and any
        /// converted error are reported by the UploadEnded message in the finally block in every
        /// case.
        /// </summary>
        public async Task DoWork()
        {
            // Guards against overlapping runs, since both StartAsync and every queue-change
            // message call this method. The check and the state change are made under one lock.
            Interlocked.Exchange(ref m_IsWorkRequested, 1);
            lock (m_WorkLock)
            {
                if (WorkingState != WorkingState.Idle)
                {
                    return;
                }

                WorkingState = WorkingState.Starting;
            }
            // Cleared only after this call has won the start, so any request arriving from now on
            // is remembered for the rerun at the end.
            Interlocked.Exchange(ref m_IsWorkRequested, 0);
            // Each run takes the queue in order again; only a run that finds the account full takes
            // the smallest items, which leaves folder rows behind.
            m_IsInsufficientStorageStateActive = false;

            // Stays null unless an exception leaves the item loop; a non-null error also prevents
            // the rerun at the end.
            UploadManagerException error = null;

            // Counts folders and files that finished without an exception; skipped, requeued and
            // failed items are not counted.
            var uploadedItems = 0;

            try
            {
                using (m_CancellationTokenSource = new CancellationTokenSource())
                {
                    var cancellationToken = m_CancellationTokenSource.Token;

                    // Backup set, policy and the client's root folder id are read once per run; if
                    // any of these calls fails, the run ends before an item is taken.
                    var backupSet = await m_ApplicationHelper.GetBackupSetAsync(cancellationToken);

                    var policy = (await m_BackupClientsService.GetPolicyAsync(cancellationToken)).ToPolicy();

                    m_RootFolderId = (await m_BackupClientsService.GetClientAsync(backupSet.LicenseId, cancellationToken)).FolderId;

                    // Maps local folder paths to remote folder ids for this run only;
                    // FindOrCreateParent fills it so that each ancestor folder is created at most
                    // once per run.
                    var directoryCache = new Dictionary<string, Guid>();

                    var coreHelper = new CoreHelper(backupSet, policy);

                    IResourceItem resourceItem;

                    while ((resourceItem = await GetNextResourceItem(cancellationToken)) != null)
                    {
                        try
                        {
                            // An invalid item has already been taken from the queue, and it is
                            // neither requeued nor counted.
                            if (!coreHelper.IsFileValidForUpload(resourceItem))
                            {
                                logger.Info($"File not valid - Skipping upload. Path: {resourceItem.FullPath}");
                                continue;
                            }

                            if (resourceItem.Attributes.HasFlag(FileAttributes.Directory))
                            {
                                logger.InfoFormat("Create directory: {0}", resourceItem.FullPath);

                                await MakeDirectory(resourceItem, directoryCache, cancellationToken);
                            }
                            else
                            {
                                try
                                {
                                    logger.InfoFormat("Putting file: {0}", resourceItem.FullPath);

                                    await UploadFileAsync(resourceItem, directoryCache, cancellationToken);
                                }
                                catch (ApiException apiException) when (apiException.StatusCode == StatusCode.InsufficientStorage && !m_IsInsufficientStorageStateActive)
                                {
                                    // First insufficient-storage response for a file in this run:
                                    // the file is requeued and the run continues in smallest-first
                                    // mode, in which smaller files may still fit. A second such
                                    // response skips this filter and reaches the outer handler
                                    // below, which ends the run.
                                    logger.Error($"Unsuccessful put cause of insufficient storage. Putting item back in queue and seting application into Insufficient Storage State. File: {resourceItem.FullPath}", apiException);

                                    await PutResourceItemInQueueAsync(resourceItem, cancellationToken);

                                    m_IsInsufficientStorageStateActive = true;

                                    continue;
                                }
                            }
                            // Reached only when the folder or file finished; the continue
                            // statements above skip both the count and the history row.
                            uploadedItems++;

                            await AddTransferToHistoryAsync(resourceItem, cancellationToken);
                        }
                        catch (OperationCanceledException operationCanceledException) when (!cancellationToken.IsCancellationRequested)
                        {
                            // Cancellation from any source other than this run's token is treated
                            // as a timeout: the item is requeued and the run ends with a TimeOut
                            // error. The requeue passes no token because the run's token may
                            // already be cancelled.
                            await PutResourceItemInQueueAsync(resourceItem);

                            logger.InfoFormat("Time out. Putting file back in queue. Path: {0}", resourceItem.FullPath);

                            throw new UploadManagerException(UploadManagerExceptionStatusCode.TimeOut, "Time out.", operationCanceledException);
                        }
                        catch (OperationCanceledException)
                        {
                            // Cancellation through StopAsync or Cleanup returns the item to the
                            // regular queue, so the next run picks it up again.
                            await PutResourceItemInQueueAsync(resourceItem);

                            logger.InfoFormat("User abort. Putting file back in queue. Path: {0}", resourceItem.FullPath);

                            throw;
                        }
                        catch (UploadManagerException uploadManagerException) when (uploadManagerException.StatusCode == UploadManagerExceptionStatusCode.OperationAborted)
                        {
                            await PutResourceItemInQueueAsync(resourceItem);

                            logger.InfoFormat("User abort. Putting file back in queue. Path: {0}", resourceItem.FullPath);

                            throw;
                        }
                        catch (UnauthorizedAccessException unauthorizedAccessException)
                        {
                            // An access error puts the item on the failed list instead of the
                            // regular queue, and the loop moves on.
                            await PutResourceItemInFailedListAsync(resourceItem);

                            logger.Debug(string.Format("Could not access file. Adding to retry queue. Path: {0}", resourceItem.FullPath), unauthorizedAccessException);
                        }
                        catch (ApiException apiException) when (apiException.StatusCode == StatusCode.InsufficientStorage)
                        {
                            // Reached for a file only while smallest-first mode is already active,
                            // or for a folder whose creation failed this way on every attempt; the
                            // item is requeued and the exception ends the whole run.
                            await PutResourceItemInQueueAsync(resourceItem);

                            logger.Error($"Insufficient storage. Putting item back in queue and throwing exception. File: {resourceItem.FullPath}", apiException);

                            throw;
                        }
                        catch (UploadManagerException uploadManagerException) when (uploadManagerException.StatusCode == UploadManagerExceptionStatusCode.FileIsLocked)
                        {
                            // UploadFileAsync throws this before any server call; locked files
                            // also go to the failed list.
                            await PutResourceItemInFailedListAsync(resourceItem);

                            logger.InfoFormat("File seems to be locked. Putting file in retry queue. Path: {0}", resourceItem.FullPath);
                        }
                        catch (DirectoryNotFoundException directoryNotFoundException)
                        {
                            // A folder or file path that has gone missing drops the item: it is
                            // not requeued and not written to history.
                            logger.Error($"Item could not be found. Skipping item. Path: {resourceItem.FullPath}", directoryNotFoundException);
                        }
                        catch (Exception exception)
                        {
                            // Any other error, including one that UploadFileAsync or MakeDirectory
                            // gave up on after its retries, sends the item to the failed list, and
                            // the loop continues.
                            await PutResourceItemInFailedListAsync(resourceItem);

                            logger.Error($"Unsuccessful upload. File: {resourceItem.FullPath}", exception);
                        }

                        // Stops between items once cancellation has been requested, even if the
                        // item itself completed.
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }
            }
            catch (Exception exception)
            {
                // Every exception that ends the run, user cancellation included, is converted and
                // reported in the ended message rather than thrown to the caller.
                error = UploadManagerExceptionHelper.Convert(exception);
            }
            finally
            {
                // The using block has already disposed the source; after the field is cleared, a
                // later StopAsync finds nothing to cancel.
                m_CancellationTokenSource = null;

                WorkingState = WorkingState.Idle;

                // Published after the state has gone back to Idle, so any DoWork call made in
                // response finds the manager idle.
                m_MessageBus?.OnUploadEnded.Publish(new UploadEndedMessage(uploadedItems, error));
            }

            // A queue change that came after this run last read the queue found it still working
            // and returned; its items are uploaded now.
            if (Interlocked.Exchange(ref m_IsWorkRequested, 0) == 1 && error == null)
                await DoWork();
        }

        /// <summary>
        /// Takes queue items until one names a path that still exists, and returns it as a
        /// ResourceItem built from the file system, or null when the queue is empty. Each take runs
        /// in its own transaction scope, which is completed whether or not the path exists, so
        /// missing paths leave the queue for good. Example: with a deleted file followed by an
        /// existing folder, the first pass takes and drops the file and the second pass returns the
        /// folder.
        /// </summary>
        private async Task<IResourceItem> GetNextResourceItem(CancellationToken cancellationToken)
        {
            IResourceItem result = null;
            IUploadQueueItem queueItem;

            do
            {
                using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                {
                    queueItem = await GetNextResourceItemFromDatabase(cancellationToken);

                    if (queueItem != null)
                    {
                        // IsDirectory comes from the queue row, so a path that has since become
                        // the other kind of item is treated as missing, because FileInfo.Exists is
                        // false for a directory and DirectoryInfo.Exists is false for a file.
                        if (!queueItem.IsDirectory)
                        {
                            var fileInfo = new FileInfo(queueItem.Path);

                            if (fileInfo.Exists)
                            {
                                result = new ResourceItem(fileInfo);
                            }
                        }
                        else
                        {
                            var directoryInfo = new DirectoryInfo(queueItem.Path);

                            if (directoryInfo.Exists)
                            {
                                result = new ResourceItem(directoryInfo);
                            }
                        }
                    }

                    scope.Complete();
                }
            } while (result == null && queueItem != null);   // Try to get next item if file or directory does not exist.

            return result;
        }

        /// <summary>
        /// Items with a stored resumable upload are taken first, so interrupted large files
        /// continue before new work starts. A stored upload whose path is no longer queued is
        /// aborted on the server, tolerating NotFound, and its record is deleted; the loop then
        /// tries the next stored upload. Only when none matches is a plain queue item taken: the
        /// smallest in insufficient-storage mode, otherwise the first.
        /// </summary>
        private async Task<IUploadQueueItem> GetNextResourceItemFromDatabase(CancellationToken cancellationToken)
        {
            IUploadQueueItem result = null;

            IResumableUpload resumableUpload;
            while ((resumableUpload = await m_ResumableUploadDao.GetFirstAsync(cancellationToken)) != null && result == null)
            {
                var queueItem = await m_UploadQueueDao.TakeFromPathAsync(resumableUpload.FullPath, cancellationToken);
                
                if (queueItem != null)
                {
                    result = queueItem;
                }
                else
                {
                    try
                    {
                        await m_UploadService.AbortResumableAsync(resumableUpload.UploadUri, cancellationToken);
                    }
                    catch (ApiException apiException) when (apiException.StatusCode == StatusCode.NotFound)
                    {
                        logger.Debug("Resumable upload not found on server.", apiException);
                    }

                    await m_ResumableUploadDao.DeleteAsync(resumableUpload, cancellationToken);

                    logger.Debug(string.Format("Resumable upload was removed from database. {0}", resumableUpload?.UploadUri));
                }
            }

            if (result == null)
            {
                if (m_IsInsufficientStorageStateActive)
                {
                    result = await m_UploadQueueDao.TakeSmallestAsync(cancellationToken);
                }
                else
                {
                    result = await m_UploadQueueDao.TakeFirstAsync(cancellationToken);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns an item to the regular queue unless a row for the same path already exists, so
        /// an item that was queued again in the meantime is not duplicated; the check and the save
        /// share one transaction scope.
        /// </summary>
        private async Task PutResourceItemInQueueAsync(IResourceItem resourceItem, CancellationToken cancellationToken = default)
        {
            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                if (!await m_UploadQueueDao.ExistsAsync(resourceItem.FullPath, cancellationToken))
                {
                    await m_UploadQueueDao.SaveAsync(resourceItem, cancellationToken);
                }

                scope.Complete();
            }
        }

        /// <summary>
        /// Uses the same duplicate check as PutResourceItemInQueueAsync, but saves the item through
        /// SaveFailedAsync.
        /// </summary>
        private async Task PutResourceItemInFailedListAsync(IResourceItem resourceItem, CancellationToken cancellationToken = default)
        {
            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                if (!await m_UploadQueueDao.ExistsAsync(resourceItem.FullPath, cancellationToken))
                {
                    await m_UploadQueueDao.SaveFailedAsync(resourceItem, cancellationToken);
                }

                scope.Complete();
            }
        }

        /// <summary>
        /// Writes one history row inside its own transaction scope; it is called only after DoWork
        /// has counted the item.
        /// </summary>
        private async Task AddTransferToHistoryAsync(IResourceItem resourceItem, CancellationToken cancellationToken)
        {
            var uploadHistoryItem = new UploadHistoryItem(resourceItem);

            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                await m_TransferHistoryDao.SaveAsync(uploadHistoryItem, cancellationToken);

                scope.Complete();
            }
        }

        /// <summary>
        /// Uploads one file, resuming a stored resumable upload when the file is unchanged and
        /// starting a new one otherwise. Transient failures are retried: retries starts at 0 and
        /// maxRetries is 3, so the filter below admits the first two failures, and the third
        /// consecutive failure reaches the final catch, which aborts the upload on the server and
        /// rethrows.
        /// </summary>
        private async Task UploadFileAsync(IResourceItem resourceItem, IDictionary<string, Guid> directoryCache, CancellationToken cancellationToken)
        {
            // Checked before any server call, so a locked file fails fast and DoWork sends it to
            // the failed list.
            if (FileHelper.IsFileLocked(resourceItem.FullPath))
            {
                throw new UploadManagerException(UploadManagerExceptionStatusCode.FileIsLocked, $"File \"{resourceItem.FullPath}\" seems to be locked.");
            }

            // The throttle is one shared instance, and its speed is set again for every file from
            // the current policy and the user's limit.
            var networkThrottling = NetworkThrottling.Instance;
            var uploadLimit = await GetUploadLimit(cancellationToken);

            networkThrottling.MaxTransferSpeed = uploadLimit;

            var retries = 0;
            var maxRetries = 3;

            while (true)
            {
                IResumableUpload resumableUpload = null;

                try
                {
                    // Called again on each retry: a stored upload resumes from the progress the
                    // server reports, while an unstored small upload was aborted in the finally
                    // block and starts over.
                    resumableUpload = await GetOngoingResumableUpload(resourceItem, cancellationToken);

                    if (resumableUpload == null)
                    {
                        resumableUpload = await StartNewResumableUpload(resourceItem, directoryCache, cancellationToken);
                    }

                    // Reports the queue totals and this file's starting offset before any data is
                    // sent.
                    await SendQueueStatistics(resourceItem.FullPath, resumableUpload.Progress, resourceItem.Size, cancellationToken);

                    WorkingState = WorkingState.Working;

                    // FileShare.Read lets other readers open the file during the upload but not
                    // writers.
                    using (var fileStream = new FileStream(resourceItem.FullPath, FileMode.Open, FileAccess.Read, FileShare.Read, 262144))
                    {
                        using (var throttledStream = new ThrottledStream(fileStream))
                        {
                            // The progress wrapper starts at the resumed offset, so the progress
                            // reported for a resumed file does not restart at zero.
                            using (var progressStream = new ProgressStream(throttledStream, resumableUpload.Progress, throttledStream.Length, resourceItem.FullPath))
                            {
                                logger.Debug(string.Format("Starting upload.. File: {0}, Size: {1} bytes", resourceItem.FullPath, progressStream.Length));

                                progressStream.ProgressChanged += ProgressStream_ProgressChanged;

                                // progress is the byte offset of the next chunk; each server reply
                                // supplies the new offset, which the next CopyStreamPartAsync call
                                // seeks to.
                                var progress = resumableUpload.Progress;
                                var uploadUri = resumableUpload.UploadUri;

                                // Example: a 12,000,000-byte file resumed at 5,000,000 sends bytes
                                // 5,000,000 to 9,999,999 and then the last 2,000,000, and the loop
                                // stops once the reply reaches 12,000,000. A zero-byte file still
                                // sends one empty chunk, because the length check comes after the
                                // first send.
                                do
                                {
                                    using (var memStream = await CopyStreamPartAsync(progressStream, progress, CHUNK_SIZE, cancellationToken))
                                    {
                                        logger.Debug($"Uploading chunk.. Byte {progress} to {progress + memStream.Length} bytes of total {progressStream.Length}");

                                        progress = (await m_UploadService.UploadChunkAsync(uploadUri, memStream, progress, progressStream.Length, cancellationToken)).Progress;

                                        cancellationToken.ThrowIfCancellationRequested();
                                    }
                                }
                                while (progress < progressStream.Length);

                                if (resumableUpload.Id > 0)     // Only delete resumable upload if it was stored in the database
                                {
                                    using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                                    {
                                        await m_ResumableUploadDao.DeleteAsync(resumableUpload, cancellationToken);

                                        scope.Complete();

                                        logger.Debug("Resumable upload was removed from database.");
                                    }
                                }

                                // Clearing it marks success, so the finally block below does not
                                // abort a finished upload.
                                resumableUpload = null; // Upload completed
                            }
                        }
                    }

                    logger.Debug("File was succssesfuly uploaded.");

                    break;
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (ApiException apiException) when (apiException.StatusCode == StatusCode.InsufficientStorage) // Should not try to resume if insufficient storage.
                {
                    // Insufficient storage is not retried: the partial upload is aborted and
                    // cleared, so finally does not abort it again, and DoWork then chooses between
                    // smallest-first mode and ending the run.
                    await AbortResumableUpload(resumableUpload, cancellationToken);
                    resumableUpload = null;

                    throw;
                }
                catch (ApiException apiException) when (apiException.StatusCode == StatusCode.PaymentRequired) // Payer required for more storage.
                {
                    // These API errors go straight to DoWork without a retry; the finally block
                    // still aborts an unstored upload.
                    throw;
                }
                catch (ApiException apiException) when(apiException.StatusCode == StatusCode.RateLimitExceeded)
                {
                    throw;
                }
                catch (IOException ioException) when (ioException.HResult == unchecked((int)0x8007016A))
                {
                    // An IOException with this HResult is also rethrown at once instead of
                    // retried.
                    throw;
                }
                catch (Exception exception) when (retries < (maxRetries - 1))
                {
                    // The 5-second wait observes the cancellation token, so a stop during the wait
                    // ends the upload with OperationCanceledException.
                    retries++;
                    logger.Error($"Failed to put. Attempt {retries} of {maxRetries}.", exception);

                    await Task.Delay(5000, cancellationToken);
                }
                catch
                {
                    // Reached on the third consecutive failure, or when the token is cancelled
                    // during the abort after an earlier failure; the upload is aborted on the
                    // server whether or not it is stored, and the exception then goes to DoWork.
                    await AbortResumableUpload(resumableUpload, cancellationToken);
                    resumableUpload = null;

                    throw;
                }
                finally
                {
                    // Always abort uncompleted resumable uploads with small file size. By design only files under 5MB can have a resumable upload without an entry in the database.
                    try
                    {
                        // Stored uploads are left on the server so a later run can resume them; an
                        // unstored one has no record to resume from.
                        if ((resumableUpload != null) && (resumableUpload.Id == 0))
                        {
                            await AbortResumableUpload(resumableUpload, cancellationToken);
                        }
                    }
                    catch (Exception exception)
                    {
                        logger.Error("Failed to abort small resumable upload.", exception);
                    }
                }

                // Reached only after a retry delay; stops here if cancellation arrived during the
                // delay.
                cancellationToken.ThrowIfCancellationRequested();

                resumableUpload = null;
            }
        }

        /// <summary>
        /// Best effort: a null upload is ignored and every failure is swallowed or logged, so calls
        /// from catch and finally blocks never replace the exception being handled.
        /// </summary>
        private async Task AbortResumableUpload(IResumableUpload resumableUpload, CancellationToken cancellationToken)
        {
            if (resumableUpload == null)
            {
                return;
            }

            try
            {
                await m_UploadService.AbortResumableAsync(resumableUpload.UploadUri, cancellationToken);

                logger.Debug(string.Format("ResumableUpload {0} was aborted.", resumableUpload.UploadUri));
            }
            catch (HttpRequestException)
            {
                // Can't do mutch with this exception .. e.g. Remote name could not be resolved
            }
            catch (Exception exception)
            {
                logger.Error(exception);
            }
        }

        /// <summary>
        /// Raised by ProgressStream while it reads; exceptions are logged so that a progress
        /// problem cannot break the upload.
        /// </summary>
        private void ProgressStream_ProgressChanged(object sender, ProgressChangedEventArgs args)
        {
            try
            {
                if (OnUploadFileTransferProgress != null)
                {
                    OnUploadFileTransferProgress.Publish(new UploadTransferProgressMessage(args.FilePath, args.TransferredData, args.TotalFileSize));
                }
            }
            catch (Exception exception)
            {
                logger.Error(exception);
            }
        }

        /// <summary>
        /// Resolves the remote parent folder, opens a resumable upload on the server with the
        /// file's name, times and size, and returns it with progress 0. Only files larger than
        /// CHUNK_SIZE are stored in the database, in which case result becomes the object
        /// InsertAsync returns. Example: a 6,000,000-byte file gets a stored record, while a
        /// 4,000,000-byte file keeps Id 0.
        /// </summary>
        private async Task<IResumableUpload> StartNewResumableUpload(IResourceItem resourceItem, IDictionary<string, Guid> directoryCache, CancellationToken cancellationToken)
        {
            logger.Debug($"Starting new resumable upload. File: {resourceItem.FullPath}, Size: {resourceItem.Size} byte");

            IResumableUpload result;

            var parentId = await FindOrCreateParent(resourceItem, directoryCache, cancellationToken);

            var fileMetadata = new FileMetadata
            {
                FileName = Path.GetFileName(resourceItem.FullPath),
                Accessed = resourceItem.Accessed,
                Created = resourceItem.Created,
                Modified = resourceItem.Modified,
                ParentId = parentId,
                FileSize = resourceItem.Size
            };

            var uploadUri = await m_UploadService.StartResumableAsync(fileMetadata, cancellationToken);

            result = new ResumableUpload(resourceItem, uploadUri);

            if (resourceItem.Size > CHUNK_SIZE)
            {
                using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                {
                    result = await m_ResumableUploadDao.InsertAsync(result, cancellationToken);

                    scope.Complete();

                    logger.Debug("Resumable upload was inserted to database.");
                }
            }

            return result;
        }
        
        /// <summary>
        /// Finds a stored resumable upload for the file and checks that it is still usable. If the
        /// stored modify time and the file's last write time differ under EqualsToWithPrecision
        /// with a seconds-level format, the server upload is aborted and the record deleted;
        /// otherwise the server is asked for the current progress. A NotFound from either server
        /// call also deletes the record. Returns null whenever no usable upload remains, and
        /// UploadFileAsync then starts a new one.
        /// </summary>
        private async Task<IResumableUpload> GetOngoingResumableUpload(IResourceItem resourceItem, CancellationToken cancellationToken)
        {
            IResumableUpload resumableUpload = null;

            var removeUpload = false;

            try
            {
                using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                {
                    resumableUpload = await m_ResumableUploadDao.GetResumableUploadAsync(resourceItem.FullPath, cancellationToken);

                    scope.Complete();
                }

                if (resumableUpload != null)
                {
                    logger.Debug("Found resumable upload for file: " + resourceItem.FullPath);

                    var fileInfo = new FileInfo(resumableUpload.FullPath);

                    if (!resumableUpload.ModifyDate.EqualsToWithPrecision(fileInfo.LastWriteTimeUtc, "yyyy-MM-dd HH:mm:ss"))
                    {
                        removeUpload = true;

                        await m_UploadService.AbortResumableAsync(resumableUpload.UploadUri, cancellationToken);

                        logger.Debug("File was changed localy since last upload. Removing it from database.. File: " + resourceItem.FullPath);
                    }
                    else
                    {
                        resumableUpload.Progress = await m_UploadService.GetResumableStatusAsync(resumableUpload.UploadUri, cancellationToken);

                        logger.Debug($"Resumable upload progress is updated to: {resumableUpload.Progress}");
                    }
                }
                else
                {
                    logger.Debug("No resumable upload found in database. File: " + resourceItem.FullPath);
                }
            }
            catch (ApiException apiException) when (apiException.StatusCode == StatusCode.NotFound)
            {
                logger.Error($"Could not find ongoing upload on server. Removing it from database.. File: {resourceItem.FullPath}", apiException);

                removeUpload = true;
            }

            if (removeUpload)
            {
                using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                {
                    await m_ResumableUploadDao.DeleteAsync(resumableUpload, cancellationToken);

                    scope.Complete();
                }

                resumableUpload = null;

                logger.Debug("Resumable upload was removed from database. File: " + resourceItem.FullPath);
            }

            return resumableUpload;
        }

        /// <summary>
        /// Copies up to bytesToRead bytes starting at offset into a new MemoryStream, rewound to
        /// its start; reading stops early at the end of the input, so the last chunk of a file is
        /// shorter. The caller owns and disposes the result. Example: offset 10,000,000 on a
        /// 12,000,000-byte stream with bytesToRead 5,000,000 yields 2,000,000 bytes, read in pieces
        /// of at most 262,144 bytes.
        /// </summary>
        private static async Task<Stream> CopyStreamPartAsync(Stream input, long offset, int bytesToRead, CancellationToken cancellationToken)
        {
            var result = new MemoryStream();
            var buffer = new byte[262144];
            
            input.Seek(offset, SeekOrigin.Begin);

            int bytesRead;

            while (bytesToRead > 0 && (bytesRead = await input.ReadAsync(buffer, 0, Math.Min(buffer.Length, bytesToRead), cancellationToken)) > 0)
            {
                await result.WriteAsync(buffer, 0, bytesRead);

                bytesToRead -= bytesRead;
            }

            result.Seek(0, SeekOrigin.Begin);

            return result;
        }

        private static Stream CopyStreamPart(Stream input, long offset, int bytesToRead)
        {
            var result = new MemoryStream();
            var buffer = new byte[262144];


            input.Seek(offset, SeekOrigin.Begin);

            int bytesRead;
            while (bytesToRead > 0 && (bytesRead = input.Read(buffer, 0, Math.Min(buffer.Length, bytesToRead))) > 0)
            {
                result.Write(buffer, 0, bytesRead);

                bytesToRead -= bytesRead;
            }

            result.Seek(0, SeekOrigin.Begin);

            return result;
        }

        //Create path in web archive
        private async Task MakeDirectory(IResourceItem resourceItem, IDictionary<string, Guid> directoryCache, CancellationToken cancellationToken)
        {
            // Because the filter allows a retry while retries is below maxRetries, a folder gets
            // up to four attempts, 5 seconds apart; the exception from the fourth failure escapes
            // to DoWork.
            var retries = 0;
            var maxRetries = 3;

            // A folder counts as 0 of 1 before it is created and 1 of 1 afterwards, so folders
            // appear in progress reports like one-byte files.
            await SendQueueStatistics(resourceItem.FullPath, 0, 1, cancellationToken);

            WorkingState = WorkingState.Working;

            while (true)
            {
                try
                {
                    // Only the ancestors are created and cached here; the folder itself is created
                    // below, under the returned parent id.
                    var parentId = await FindOrCreateParent(resourceItem, directoryCache, cancellationToken);

                    var name = resourceItem.Name;

                    // A drive root such as D:\ becomes a folder named D.
                    if (name.EndsWith(@":\"))            //Check if file is root (C:\, D:\..)
                    {
                        name = name.Replace(@":\", string.Empty);
                    }

                    var folder = new FolderMetadata
                    {
                        ParentId = parentId,
                        Name = name,
                        Created = resourceItem.Created,
                        Accessed = resourceItem.Accessed,
                        Modified = resourceItem.Modified,
                        Attributes = (short)resourceItem.Attributes
                    };

                    await m_FileService.CreateFolderAsync(folder, cancellationToken);

                    if (OnUploadFileTransferProgress != null)
                    {
                        OnUploadFileTransferProgress.Publish(new UploadTransferProgressMessage(resourceItem.FullPath, 1, 1));
                    }

                    break;
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception exception) when (retries < maxRetries)
                {
                    retries++;
                    logger.Error($"Failed to make directory. Attempt {retries} of {maxRetries}.", exception);

                    await Task.Delay(TimeSpan.FromSeconds(5));
                }
            }
        }

        /// <summary>
        /// Returns the remote id of the folder that should contain the item, creating missing
        /// ancestor folders from the drive down. Trace for C:\Docs\a.txt with an empty cache: the
        /// directory is C:\Docs; segment C: becomes the key C:\ and a folder named C is created
        /// under the root; then C:\Docs creates Docs under it. Both keys are cached, so a later
        /// file in C:\Docs hits the cache at once.
        /// </summary>
        private async Task<Guid> FindOrCreateParent(IResourceItem resourceItem, IDictionary<string, Guid> directoryCache, CancellationToken cancellationToken)
        {
            if (m_RootFolderId == Guid.Empty)
            {
                throw new ArgumentException($"Field {nameof(m_RootFolderId)} has not been set.");
            }

            var path = resourceItem.FullPath;

            // A drive root path such as D:\ becomes D, which contains no backslash, so its parent
            // is the account root.
            if (path.EndsWith(@":\")) //Check if directory is root (C:\, D:\..)
            {
                path = path.Replace(@":\", string.Empty);
            }

            var parentId = m_RootFolderId;

            // A path without a backslash lies directly under the account root.
            if (path.IndexOf('\\') != -1)
            {
                var directory = path.Substring(0, path.LastIndexOf('\\'));

                Guid cachedFolderId;
                if (directoryCache.TryGetValue(directory, out cachedFolderId))
                {
                    parentId = cachedFolderId;
                }
                else
                {
                    var segmentPath = string.Empty;
                    foreach (var segment in directory.Split('\\'))
                    {
                        segmentPath = Path.Combine(segmentPath, segment);

                        // Path.Combine adds no separator after a drive segment such as C:, so the
                        // backslash is appended here before the segment is used as a cache key and
                        // as the base for the next segment.
                        if (segmentPath.EndsWith(":"))
                        {
                            segmentPath += @"\";
                        }

                        if (directoryCache.TryGetValue(segmentPath, out cachedFolderId))
                        {
                            parentId = cachedFolderId;
                        }
                        else
                        {
                            var createFolderRequest = new FolderMetadata
                            {
                                ParentId = parentId,
                                Name = segment.Replace(":", "")
                            };

                            parentId = (await m_FileService.CreateFolderAsync(createFolderRequest, cancellationToken)).Id;
                            // Add would throw on a duplicate key, which cannot happen here because
                            // this key was just looked up and found missing.
                            directoryCache.Add(segmentPath, parentId);
                        }

                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }
            }

            return parentId;
        }

        // Returns the lowest BackupPolicy limit and current ExtraUploadLimit setting in bytes per second
        private async Task<long> GetUploadLimit(CancellationToken cancellationToken)
        {
            // Get UploadLimit from BackupPolicy
            var backupPolicy = (await m_BackupClientsService.GetPolicyAsync(cancellationToken)).ToPolicy();
            // Bytes per second, as the comparison with the converted user limit below requires.
            var maxUploadLimitPolicy = backupPolicy.MaxUploadLimit;

            // Get Extra UploadLimit as configured by user
            var extraUploadLimitKbs = await m_ApplicationHelper.GetUploadLimitAsync(cancellationToken);

            // Convert KB's to byte's
            long extraUploadLimitBytes = (Convert.ToInt64(extraUploadLimitKbs) * 1000);

            // Example: a user limit of 500 KB/s gives 500,000 bytes per second and wins over a
            // policy limit of 1,000,000; a user limit of zero, or one at or above the policy
            // limit, leaves the policy limit in force.
            return ((extraUploadLimitBytes > 0) && (extraUploadLimitBytes < maxUploadLimitPolicy)) ? extraUploadLimitBytes : maxUploadLimitPolicy;    // Just return ExtraUploadLimit if it is set lower than BackupPolicy
        }

        /// <summary>
        /// Reads the queue count and total size together in one transaction scope and publishes
        /// them with the current file's progress; without a message bus the queries still run but
        /// nothing is published.
        /// </summary>
        private async Task SendQueueStatistics(string currentFilePath = null, long currentFileTransferredData = 0, long currentFileTotalFileSize = 0, CancellationToken cancellationToken = default)
        {
            int itemsInQueue = 0;
            long queueSize = 0;

            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                itemsInQueue = await m_UploadQueueDao.CountAsync(cancellationToken);          // Number of items in ongoing upload
                queueSize = await m_UploadQueueDao.TotalQueueSizeAsync(cancellationToken);    // Size of items in ongoing upload
                scope.Complete();
            }

            var message = new TransferStatisticsMessage
            {
                ItemsInQueue = itemsInQueue,
                QueueSize = queueSize,
                CurrentFilePath = currentFilePath,
                CurrentFileTransferredData = currentFileTransferredData,
                CurrentFileTotalSize = currentFileTotalFileSize
            };

            m_MessageBus?.OnUploadProgressChanged.Publish(message);
        }

        /// <summary>
        /// Runs on m_Fiber for the newest progress message; the 1-second token limits each
        /// statistics query, so a slow database does not hold up progress reporting. An async void
        /// method has no caller to observe its exceptions, so all of them are caught and logged
        /// here.
        /// </summary>
        private async void OnTransferProgress(UploadTransferProgressMessage msg)
        {
            try
            {
                using (var cancellationTokenSource = new CancellationTokenSource(1000))
                {
                    await SendQueueStatistics(msg.FilePath, msg.TransferredFileData, msg.TotalFileSize, cancellationTokenSource.Token);
                }
            }
            catch (TaskCanceledException taskCanceledException)
            {
                logger.Debug("Task was canceled.", taskCanceledException);
            }
            catch (Exception exception)
            {
                logger.Error(exception);
            }
        }

        /// <summary>
        /// Starts a run on a pool task without waiting for it; overlapping calls are resolved
        /// inside DoWork, which records the request and runs again after the current run when
        /// needed.
        /// </summary>
        private void OnUploadQueueChanged(EmptyMessage obj)
        {
            try
            {
                Task.Factory.StartNew(() => DoWork());
            }
            catch (Exception exception)
            {
                logger.Error(exception);
            }
        }

        #endregion

        #region IManager implementation
        /// <summary>
        /// For a manager that was not disposed, the finalizer only cancels the run and disposes the
        /// fiber through Cleanup.
        /// </summary>
        ~UploadManager()
        {
            Cleanup();
        }

        /// <summary>
        /// Cancels any running upload and disposes the fiber, after which no further progress or
        /// queue-change messages are handled; exceptions are swallowed because this also runs from
        /// the finalizer.
        /// </summary>
        private void Cleanup()
        {
            try
            {
                m_CancellationTokenSource?.Cancel();
                m_Fiber?.Dispose();
            }
            catch
            {
                // ignored
            }
        }

        private bool m_Disposed;

        private bool Disposed
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return m_Disposed;
            }
        }

        /// <summary>
        /// Synchronized on the instance, so concurrent calls run Cleanup only once;
        /// SuppressFinalize then keeps the finalizer from running it again.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Dispose()
        {
            if (!m_Disposed)
            {
                Cleanup();

                m_Disposed = true;

                GC.SuppressFinalize(this);
            }
        }
        #endregion
    }
}
