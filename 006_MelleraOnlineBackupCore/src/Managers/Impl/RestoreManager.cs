/*
 * Drains a persisted restore queue on a background task, recreating directories and downloading
 * files from the online service to their local paths, then recording each restored item in the
 * transfer history. StartAsync launches one DoWork run, and StopAsync cancels it through the
 * CancellationTokenSource that the run creates and clears again. Progress reaches the UI in two
 * steps: download and directory steps publish to a private channel, and a fiber passes on the
 * latest message in each 200 ms window as queue statistics on the message bus. WorkingState moves
 * Idle → Starting → Working → Idle, each change announced on the bus, and every run ends by
 * publishing a RestoreEndedMessage.
 */
namespace Mellera.OnlineBackup.Core.Managers.Impl
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Transactions;
    using log4net;
    using Mellera.Api4.Wrapper.Exceptions;
    using Mellera.Api4.Wrapper.Services;
    using Mellera.OnlineBackup.Common.Dao;
    using Mellera.OnlineBackup.Common.Entities;
    using Mellera.OnlineBackup.Common.Exceptions;
    using Mellera.OnlineBackup.Common.Extensions;
    using Mellera.OnlineBackup.Common.Interfaces;
    using Mellera.OnlineBackup.Common.Messaging;
    using Mellera.OnlineBackup.Common.Messaging.Messages;
    using Mellera.OnlineBackup.Common.Utils;
    using Mellera.OnlineBackup.Common.Utils.Throttling;
    using Mellera.OnlineBackup.Core.Helpers;
    using Mellera.OnlineBackup.Core.Utils;
    using Retlang.Fibers;
    using Retlang.Channels;

    /// <summary>
    /// Restore worker that owns its fiber and progress channel; Dispose or the finalizer cancels
    /// any active run and disposes the fiber.
    /// </summary>
    public class RestoreManager : IRestoreManager
    {
        /// <summary>
        /// Size in bytes of the read buffer used for each chunk copied from the download stream to
        /// the local file.
        /// </summary>
        private const Int32 BUFFER_SIZE = 65536;
        private readonly IApplicationHelper m_ApplicationHelper;
        private readonly IDownloadService m_DownloadService;
        private readonly IFilesService m_FilesService;
        private readonly IBackupClientsService m_BackupClientService;
        private readonly IRestoreQueueDao m_RestoreQueueDao;
        private readonly ITransferHistoryDao m_TransferHistoryDao;
        private readonly IMessageBus m_MessageBus;
        private readonly IFiber m_Fiber;
        /// <summary>
        /// Set only while DoWork is running and reset to null in its finally block, so StopAsync
        /// and Cleanup reach only the current run.
        /// </summary>
        private CancellationTokenSource m_CancellationTokenSource;
        /// <summary>
        /// Blocks a second StartAsync from launching a run until StopAsync clears it.
        /// </summary>
        private Boolean m_IsStarted = false;
        private WorkingState m_WorkingState = WorkingState.Idle;
        private Boolean m_Disposed = false;

        /// <summary>
        /// Private channel for raw progress; DoWork's path and the ProgressStream event both
        /// publish to it, and the constructor's subscription throttles delivery.
        /// </summary>
        private IChannel<DownloadTransferProgressMessage> OnDownloadFileTransferProgress { get; set; }


        public Task<WorkingState> GetWorkingState(CancellationToken cancellationToken) 
            => Task.FromResult(this.WorkingState);

        /// <summary>
        /// Exposes the current phase, while the private setter keeps bus notifications in step with
        /// changes.
        /// </summary>
        public WorkingState WorkingState
        {
            get => m_WorkingState;

            private set
            {
                // Publishing only on a real change means repeated assignments, such as setting
                // Working for every file, raise one ManagerStateChanged message and not one per
                // item.
                if (m_WorkingState != value)
                {
                    m_WorkingState = value;
                    // ReSharper disable once ConstantNullCoalescingCondition
                    m_MessageBus?.OnManagerStateChanged.Publish(new ManagerStateChangedMessage(ManagerType.Restore));
                }
            }
        }

        public RestoreManager(IApplicationHelper applicationHelper, IDownloadService downloadService, IFilesService filesService, IBackupClientsService backupClientsService, IRestoreQueueDao restoreQueueDao, ITransferHistoryDao transferHistoryDao, IMessageBus messageBus)
        {
            if (applicationHelper == null)
                throw new ArgumentNullException(nameof(applicationHelper));
            if (downloadService == null)
                throw new ArgumentNullException(nameof(downloadService));
            if (filesService == null)
                throw new ArgumentNullException(nameof(filesService));
            if (backupClientsService == null)
                throw new ArgumentNullException(nameof(backupClientsService));
            if (restoreQueueDao == null)
                throw new ArgumentNullException(nameof(restoreQueueDao));
            if (transferHistoryDao == null)
                throw new ArgumentNullException(nameof(transferHistoryDao));
            if (messageBus == null)
                throw new ArgumentNullException(nameof(messageBus));

            m_ApplicationHelper = applicationHelper;
            m_DownloadService = downloadService;
            m_FilesService = filesService;
            m_BackupClientService = backupClientsService;
            m_RestoreQueueDao = restoreQueueDao;
            m_TransferHistoryDao = transferHistoryDao;
            m_MessageBus = messageBus;
            // The fiber serialises progress handling off the download thread; it is started here
            // so the subscription below can deliver at once.
            m_Fiber = new PoolFiber();
            m_Fiber.Start();

            OnDownloadFileTransferProgress = new Channel<DownloadTransferProgressMessage>();
            // With SubscribeToLast, only the most recent message in each 200 ms interval reaches
            // OnTransferProgress, so a fast 64 KB read loop does not flood the bus with
            // statistics.
            OnDownloadFileTransferProgress.SubscribeToLast(m_Fiber, this.OnTransferProgress, 200);
        }

        /// <summary>
        /// Fires DoWork without awaiting it and returns a completed task, so callers are not
        /// blocked by the restore; errors surface only through RestoreEndedMessage.
        /// </summary>
        public Task StartAsync(CancellationToken cancellationToken)
        {
            if (m_IsStarted)
                return Task.FromResult(true);

            logger.Info("Starting manager...");

            m_IsStarted = true;
            Task.Factory.StartNew(() => DoWork());
            return Task.FromResult(true);
        }

        /// <summary>
        /// Requests cancellation and returns at once; the run notices the token at its next check,
        /// puts the current item back in the queue and ends as Idle.
        /// </summary>
        public Task StopAsync(CancellationToken cancellationToken)
        {
            logger.Info("Stopping manager...");
            try
            {
                m_CancellationTokenSource?.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // The run has just ended and disposed its source; there is nothing to cancel.
            }
            m_IsStarted = false;
            return Task.FromResult(true);
        }

        /// <summary>
        /// Processes queue items one at a time until the queue DAO returns null or an error or
        /// cancellation escapes the loop. It returns at once unless Idle, which keeps two runs from
        /// sharing m_CancellationTokenSource.
        /// </summary>
        private async Task DoWork()
        {
            if (WorkingState != WorkingState.Idle)
                return;

            WorkingState = WorkingState.Starting;
            RestoreManagerException error = null;
            // Counts items that were created or downloaded; skipped missing files are not
            // included.
            Int32 restoredItems = 0;

            try
            {
                // The using block disposes the source when the run ends; StopAsync catches the
                // ObjectDisposedException this can cause if it races with the end of the run.
                using (m_CancellationTokenSource = new CancellationTokenSource())
                {
                    CancellationToken cancellationToken = m_CancellationTokenSource.Token;

                    // Each pass asks the DAO for the next item; a null result, for example on an
                    // empty queue, ends the loop and the run normally.
                    for (IRestoreQueueItem restoreQueueItem = await GetNextRestoreQueueItemAsync(cancellationToken); restoreQueueItem != null; restoreQueueItem = await GetNextRestoreQueueItemAsync(cancellationToken))
                    {
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            // The parent folder is created first so File.Create or
                            // Directory.CreateDirectory on the item itself has somewhere to go.
                            string localFilePathDirectory = Path.GetDirectoryName(restoreQueueItem.LocalPath);
                            if (!Directory.Exists(localFilePathDirectory))
                            {
                                Directory.CreateDirectory(localFilePathDirectory);
                            }
                            if (restoreQueueItem.IsDirectory)
                            {
                                logger.InfoFormat("Create directory: {0}", restoreQueueItem.LocalPath);
                                await CreateDirectoryAsync(restoreQueueItem, cancellationToken);
                            }
                            else
                            {
                                logger.InfoFormat($"Getting file ({restoreQueueItem.RemoteId}): {restoreQueueItem.LocalPath}");
                                await DownloadFile(restoreQueueItem, cancellationToken);
                            }

                            // Counted before the history write, so a history save failure still
                            // leaves the item counted while the catch below puts it back in the
                            // queue.
                            restoredItems++;

                            await AddTransferToHistoryAsync(restoreQueueItem, cancellationToken);
                        }
                        catch (OperationCanceledException)
                        {
                            // The interrupted item is saved back so a later run can restore it,
                            // then the cancellation is rethrown and recorded as the run's error.
                            await PutItemBackInQueueAsync(restoreQueueItem);

                            logger.Info($"User abort. Putting file back in queue. Id: {restoreQueueItem.RemoteId} Path: {restoreQueueItem.LocalPath}");

                            throw;
                        }
                        catch (ApiException ex) when (ex.StatusCode == StatusCode.RESOURCE_DOES_NOT_EXIST)
                        {
                            logger.Error($"File \"{restoreQueueItem.RemoteId}\" not found. Skipping restore and continues with the next file. Local path: {restoreQueueItem.LocalPath}", ex);
                        }
                        catch (Exception)
                        {
                            logger.Error($"Unsuccessful download. Throwing exception.. File id: {restoreQueueItem.RemoteId} LocalPath: {restoreQueueItem.LocalPath}");

                            await PutItemBackInQueueAsync(restoreQueueItem);
                            throw;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Whatever ended the run is converted to a RestoreManagerException and carried in
                // the RestoreEndedMessage; it stays null when the queue simply ran out.
                error = RestoreManagerExceptionHelper.Convert(ex);
            }
            finally
            {
                // Cleared before returning to Idle so StopAsync after the run has no stale source
                // to cancel.
                m_CancellationTokenSource = null;
                WorkingState = WorkingState.Idle;

                // ReSharper disable once ConstantNullCoalescingCondition
                m_MessageBus?.OnRestoreEnded.Publish(new RestoreEndedMessage(restoredItems, error));
            }
        }

        /// <summary>
        /// Reports the directory as a one-unit transfer: statistics at 0 of 1, then after creation
        /// a progress message at 1 of 1.
        /// </summary>
        private async Task CreateDirectoryAsync(IRestoreQueueItem restoreQueueItem, CancellationToken cancellationToken)
        {
            await SendQueueStatisticsAsync(restoreQueueItem.LocalPath, 0, 1, cancellationToken);
            WorkingState = WorkingState.Working;

            Directory.CreateDirectory(restoreQueueItem.LocalPath);
            // Restores the remote modification time on the folder; CreateDirectory above does
            // nothing if the folder already exists, so only the timestamp changes then.
            Directory.SetLastWriteTime(restoreQueueItem.LocalPath, restoreQueueItem.ModifyDate);

            OnDownloadFileTransferProgress?.Publish(new DownloadTransferProgressMessage(restoreQueueItem.LocalPath, 1, 1));
        }

        /// <summary>
        /// Downloads one file with up to three retries after the first attempt, 5 seconds apart.
        /// For example, if attempts one to three fail, retries becomes 1, 2 and 3; when the fourth
        /// fails the filter retries &lt; maxRetries is false and the exception goes to DoWork.
        /// </summary>
        private async Task DownloadFile(IRestoreQueueItem restoreQueueItem, CancellationToken cancellationToken)
        {
            NetworkThrottling instance = NetworkThrottling.Instance;

            // The limit is set on the shared throttling instance before each file, so a changed
            // policy or setting takes effect from the next file on.
            instance.MaxTransferSpeed = await GetDownloadLimit(cancellationToken);

            int retries = 0;
            int maxRetries = 3;

            while (true)
            {
                try
                {
                    // Metadata is fetched on every attempt; its Size bounds the copy loop and its
                    // Modified becomes the local timestamp.
                    var file = await m_FilesService.GetFileAsync(restoreQueueItem.RemoteId, cancellationToken);
               
                    // File.Create truncates any partial file, so every retry starts writing from
                    // byte zero.
                    using (FileStream fileStream = File.Create(restoreQueueItem.LocalPath))
                    using (Stream downloadStream = await m_DownloadService.GetFileAsync(file.Id))
                    using (ThrottledStream throttledStream = new ThrottledStream(downloadStream))
                    using (ProgressStream ps = new ProgressStream(throttledStream, 0, file.Size, restoreQueueItem.LocalPath))
                    {
                        // Chain: raw download, then ThrottledStream for speed, then
                        // ProgressStream, whose events feed the same channel as the loop below.
                        ps.ProgressChanged += ProgressStream_ProgressChanged;

                        byte[] buffer = new Byte[BUFFER_SIZE];
                        Int64 bytesLeft = file.Size;
                        Int32 bytesRead = 0;

                        // Announces the file with 0 of file.Size bytes done before the first read,
                        // so listeners see the new file even if the first chunk is slow.
                        await SendQueueStatisticsAsync(restoreQueueItem.LocalPath, 0, file.Size, cancellationToken);
                        WorkingState = WorkingState.Working;

                        // Reading is bounded by the reported file.Size. A zero-byte file skips the
                        // loop and leaves an empty file; a stream that ends early fails the attempt.
                        while (bytesLeft > 0)
                        {
                            bytesRead = await ps.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
                            if (bytesRead == 0)
                                throw new EndOfStreamException($"Download of {file.Id} ended {bytesLeft} bytes short of its size.");

                            await fileStream.WriteAsync(buffer, 0, bytesRead, cancellationToken);

                            bytesLeft -= bytesRead;

                            // Reports cumulative bytes: with file.Size 150000 and reads of 65536,
                            // 65536 and 18928, the messages carry 65536, 131072 and 150000 of
                            // 150000.
                            OnDownloadFileTransferProgress?.Publish(new DownloadTransferProgressMessage(restoreQueueItem.LocalPath, file.Size - bytesLeft, file.Size));
                           
                            cancellationToken.ThrowIfCancellationRequested();
                        }
                    }

                    // Set after the streams are disposed so closing the file cannot move the write
                    // time again.
                    File.SetLastWriteTime(restoreQueueItem.LocalPath, file.Modified);

                    break;
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (ApiException ex) when (ex.StatusCode == StatusCode.RESOURCE_DOES_NOT_EXIST)
                {
                    throw;
                }
                catch (Exception ex) when (retries < maxRetries)
                {
                    retries++;
                    logger.Error($"Failed to put. Attempt {retries} of {maxRetries}.", ex);
                    // Uses the run's token, so a stop during the wait ends the download at once
                    // rather than after 5 seconds.
                    await Task.Delay(5000, cancellationToken);
                }

                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Hands ProgressStream events to the channel; errors are logged and not rethrown so
        /// reporting cannot break the read that raised the event.
        /// </summary>
        private void ProgressStream_ProgressChanged(object sender, ProgressChangedEventArgs args)
        {
            try
            {
                // ReSharper disable once ConstantNullCoalescingCondition
                OnDownloadFileTransferProgress?.Publish(new DownloadTransferProgressMessage(args.FilePath, args.TransferredData, args.TotalFileSize));
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// Reads the next queue item inside its own transaction, which completes as soon as the
        /// read returns; async flow lets the ambient transaction follow the await.
        /// </summary>
        private async Task<IRestoreQueueItem> GetNextRestoreQueueItemAsync(CancellationToken cancellationToken)
        {
            IRestoreQueueItem restoreQueueItem = null;

            using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                restoreQueueItem = await m_RestoreQueueDao.PeekAsync(cancellationToken);

                scope.Complete();
            }

            return restoreQueueItem;
        }

        /// <summary>
        /// Saves an item back to the queue after a failure or cancellation. Callers pass no token,
        /// so saving goes ahead even when the run's token is already cancelled.
        /// </summary>
        private async Task PutItemBackInQueueAsync(IRestoreQueueItem restoreQueueItem, CancellationToken cancellationToken = default(CancellationToken))
        {
            using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                await m_RestoreQueueDao.SaveAsync(restoreQueueItem, cancellationToken);

                scope.Complete();
            }
        }

        /// <summary>
        /// Writes a history record for a finished item in its own transaction.
        /// </summary>
        private async Task AddTransferToHistoryAsync(IRestoreQueueItem resourceItem, CancellationToken cancellationToken)
        {
            RestoreHistoryItem transferHistoryItem = new RestoreHistoryItem(resourceItem);

            using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                await m_TransferHistoryDao.SaveAsync(transferHistoryItem, cancellationToken);
                scope.Complete();
            }
        }

        /// <summary>
        /// Reads the queue count and total size in one transaction, then publishes them with the
        /// current file's progress; for a directory that progress is 0 or 1 of 1, for a file it is
        /// bytes of file.Size.
        /// </summary>
        private async Task SendQueueStatisticsAsync(
            string currentFilePath = null, long currentFileTransferredData = 0, long currentFileTotalFileSize = 0, CancellationToken cancellationToken = default(CancellationToken))
        {
            Int32 itemsInQueue = 0;
            Int64 queueSize = 0;

            using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                itemsInQueue = await m_RestoreQueueDao.CountAsync(cancellationToken);
                queueSize = await m_RestoreQueueDao.TotalQueueSizeAsync(cancellationToken);
                

                scope.Complete();
            }

            TransferStatisticsMessage message = new TransferStatisticsMessage
            {
                ItemsInQueue = itemsInQueue,
                QueueSize = queueSize,
                CurrentFilePath = currentFilePath,
                CurrentFileTransferredData = currentFileTransferredData,
                CurrentFileTotalSize = currentFileTotalFileSize
            };

            // ReSharper disable once ConstantNullCoalescingCondition
            m_MessageBus?.OnDownloadProgressChanged.Publish(message);
        }

        /// <summary>
        /// Runs on the fiber for each throttled progress message; async void means any error has to
        /// be caught here, so it is logged. The 1000 ms source cancels a statistics query that
        /// takes longer than a second.
        /// </summary>
        private async void OnTransferProgress(DownloadTransferProgressMessage msg)
        {
            try
            {
                using (CancellationTokenSource cancellationTokenSource = new CancellationTokenSource(1000))
                    await SendQueueStatisticsAsync(msg.FilePath, msg.TransferredFileData, msg.TotalFileSize, cancellationTokenSource.Token);
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// Picks the effective speed limit: the application setting times 1000 wins only if it is
        /// positive and below the policy maximum. For example, a setting of 500 with a policy of
        /// 1000000 gives 500000; a setting of 0 gives the policy value.
        /// </summary>
        private async Task<Int64> GetDownloadLimit(CancellationToken cancellationToken)
        {
            IPolicy policy = (await m_BackupClientService.GetPolicyAsync(cancellationToken)).ToPolicy();
            Int64 maxDownloadLimitPolicy = (await m_BackupClientService.GetPolicyAsync(cancellationToken)).ToPolicy().MaxDownloadLimit;

            Int64 maxDownloadLimit = Convert.ToInt64(await m_ApplicationHelper.GetDownloadLimitAsync(cancellationToken)) * 1000;

            return maxDownloadLimit > 0 && maxDownloadLimit < maxDownloadLimitPolicy ? maxDownloadLimit : maxDownloadLimitPolicy;
        }

        ~RestoreManager()
        {
            Cleanup();
        }

        /// <summary>
        /// Shared by Dispose and the finalizer; exceptions are swallowed because a finalizer must
        /// not throw.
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
            }
        }

        private Boolean Disposed
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            get
            {
                return m_Disposed;
            }
        }

        /// <summary>
        /// Synchronized so concurrent calls run Cleanup once; SuppressFinalize then stops the
        /// finalizer from repeating it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void Dispose()
        {
            if (!m_Disposed)
            {
                Cleanup();

                m_Disposed = true;

                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// One logger for the class, named after the declaring type.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// History record for one restored item, always of type Download.
        /// </summary>
        private class RestoreHistoryItem : ITransferHistoryItem
        {
            public Int32 Id { get; private set; }

            public String FullPath { get; private set; }

            public Boolean IsDirectory { get; private set; }

            public Int64 Size { get; private set; }

            public DateTime Time { get; private set; }

            public TransferHistoryItemType Type { get; private set; }

            public RestoreHistoryItem(IRestoreQueueItem resourceItem)
            {
                // Id 0 marks a new record; Time is local time at creation, that is, when the item
                // finished.
                Id = 0;
                FullPath = resourceItem.LocalPath;
                IsDirectory = resourceItem.IsDirectory;
                Size = resourceItem.Size;
                Time = DateTime.Now;
                Type = TransferHistoryItemType.Download;
            }
        }

        /// <summary>
        /// Progress sample passed through the private channel: the file path, bytes done so far and
        /// the file's total size.
        /// </summary>
        private class DownloadTransferProgressMessage
        {
            public String FilePath { get; private set; }
            public Int64 TransferredFileData { get; private set; }
            public Int64 TotalFileSize { get; private set; }

            public DownloadTransferProgressMessage(String filePath, Int64 transferredFileData, Int64 totalFileSize)
            {
                FilePath = filePath;
                TransferredFileData = transferredFileData;
                TotalFileSize = totalFileSize;
            }
        }
    }
}
