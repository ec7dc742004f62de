using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using System.Windows.Input;
using log4net;
using Retlang.Fibers;
using Mellera.Api4.Wrapper.Entities;
using Mellera.Api4.Wrapper.Services;
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.Common.Exceptions;
using Mellera.OnlineBackup.Common.Helpers;
using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.Common.Messaging.Messages;
using Mellera.OnlineBackup.CommonUI.Messaging;
using Mellera.OnlineBackup.CommonUI.Messaging.Messages;
using Mellera.OnlineBackup.Common.Utils;
using Mellera.OnlineBackup.Core.Managers;
using Mellera.OnlineBackup.Core.Watchers;
using Mellera.OnlineBackup.UI.ViewModels.MainViewModelStates;

namespace Mellera.OnlineBackup.UI.ViewModels
{
    /// <summary>
    /// Data of the main window and host of its state machine (MainViewModelStates). It starts in
    /// Starting and hands the bus messages to CurrentState one at a time, in the order they were
    /// published, on its own fiber.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Length of a pause, and the wait before the managers are started again after an error.
        /// </summary>
        internal static readonly TimeSpan RestartDelay = TimeSpan.FromMinutes(30);

        private readonly IUiMessageBus m_MessageBus;
        private readonly IApplicationHelper m_ApplicationHelper;
        private readonly IConfigurationHelper m_ConfigurationHelper;
        private readonly IUploadQueueDao m_UploadQueueDao;
        private readonly ISettingsService m_SettingsService;
        private readonly IUsersService m_UsersService;
        private readonly IFiber m_Fiber;
        private readonly SynchronizationContext m_SynchronizationContext;
        private readonly System.Timers.Timer m_RestartTimer;

        private MainViewModelState m_CurrentState;
        private int m_NumberOfUnuploadableItems;
        private Subscription m_SubscriptionInfo;
        private UserStorage m_StorageInfo;
        private bool m_HasMissingBackupSetNodes;
        private TransferStatisticsMessage m_Statistics;
        private DateTime m_NextBackupScan;
        private readonly IConnectionWatcher m_ConnectionWatcher;

        public MainViewModelState CurrentState
        {
            get { return m_CurrentState; }
            set
            {
                m_CurrentState = value;
                RaisePropertyChanged(() => CurrentState);
                if (value is Idle)
                    UpdateNextBackupScan();
            }
        }

        /// <summary>
        /// The latest upload progress: items and bytes left, and the current file.
        /// </summary>
        public TransferStatisticsMessage Statistics
        {
            get { return m_Statistics; }
            private set
            {
                m_Statistics = value;
                RaisePropertyChanged(() => Statistics);
            }
        }

        /// <summary>
        /// When the scheduled scan runs next, read each time the window goes idle.
        /// </summary>
        public DateTime NextBackupScan
        {
            get { return m_NextBackupScan; }
            private set
            {
                m_NextBackupScan = value;
                RaisePropertyChanged(() => NextBackupScan);
            }
        }

        public ICommand Pause { get; private set; }

        public ICommand Resume { get; private set; }

        public ICommand ScanNow { get; private set; }

        /// <summary>
        /// Puts the failed items back in the upload queue; resuming starts the upload manager,
        /// which tries them again.
        /// </summary>
        public ICommand Retry { get; private set; }

        public IBackupManager BackupManager { get; private set; }

        public IUploadManager UploadManager { get; private set; }

        public IDeleteManager DeleteManager { get; private set; }

        /// <summary>
        /// Failed uploads waiting for a retry; above zero the idle state is IdleWithError.
        /// </summary>
        public int NumberOfUnuploadableItems
        {
            get { return m_NumberOfUnuploadableItems; }
            private set
            {
                m_NumberOfUnuploadableItems = value;
                RaisePropertyChanged(() => NumberOfUnuploadableItems);
            }
        }

        public Subscription SubscriptionInfo
        {
            get { return m_SubscriptionInfo; }
            private set
            {
                m_SubscriptionInfo = value;
                RaisePropertyChanged(() => SubscriptionInfo);
            }
        }

        /// <summary>
        /// The last scan missed folders of the backup set.
        /// </summary>
        public bool HasMissingBackupSetNodes
        {
            get { return m_HasMissingBackupSetNodes; }
            private set
            {
                m_HasMissingBackupSetNodes = value;
                RaisePropertyChanged(() => HasMissingBackupSetNodes);
            }
        }

        public UserStorage StorageInfo
        {
            get { return m_StorageInfo; }
            private set
            {
                m_StorageInfo = value;
                RaisePropertyChanged(() => StorageInfo);
            }
        }

        public MainWindowViewModel(
            IUiMessageBus messageBus,
            IBackupManager backupManager,
            IUploadManager uploadManager,
            IDeleteManager deleteManager,
            IUploadQueueDao uploadQueueDao,
            ISettingsService settingsService,
            IUsersService usersService,
            IApplicationHelper applicationHelper,
            IConfigurationHelper configurationHelper,
            IConnectionWatcher connectionWatcher)
        {
            m_MessageBus = messageBus;
            BackupManager = backupManager;
            UploadManager = uploadManager;
            DeleteManager = deleteManager;
            m_UploadQueueDao = uploadQueueDao;
            m_SettingsService = settingsService;
            m_UsersService = usersService;
            m_ApplicationHelper = applicationHelper;
            m_ConfigurationHelper = configurationHelper;
            m_ConnectionWatcher = connectionWatcher;

            // The window handles view-model errors with dialogs, so they are raised on the thread
            // that made the view model: the UI thread in the app.
            m_SynchronizationContext = SynchronizationContext.Current;

            m_Fiber = new PoolFiber();
            m_Fiber.Start();

            m_RestartTimer = new System.Timers.Timer { AutoReset = false };
            m_RestartTimer.Elapsed += (s, e) => Enqueue(() => CurrentState.OnResume());

            CurrentState = new Starting(this, messageBus, m_Fiber);

            Pause = new StateCommand(this, () => CurrentState.OnPause());
            Resume = new StateCommand(this, () => CurrentState.OnResume());
            ScanNow = new StateCommand(this, () => CurrentState.OnScanNow());
            Retry = new StateCommand(this, () =>
            {
                Task.Run(PutFailedBackInQueueAsync).Wait();
                CurrentState.OnResume();
            });

            // Subscribed on the publishing thread, so a manager's state is read as it changes.
            var publisherThread = new PublisherThreadFiber();
            messageBus.OnManagerStateChanged.Subscribe(publisherThread, OnManagerStateChanged);
            messageBus.OnUploadEnded.Subscribe(publisherThread, m => Enqueue(() => OnUploadEnded(m)));
            messageBus.OnBackupScanEnded.Subscribe(publisherThread, m => Enqueue(() => OnBackupScanEnded(m)));
            messageBus.OnDeleteJobEnded.Subscribe(publisherThread, m => Enqueue(() => OnDeleteJobEnded(m)));
            messageBus.OnUploadProgressChanged.Subscribe(publisherThread, m => Statistics = m);
            messageBus.OnNetworkConnectionDown.Subscribe(publisherThread, m => Enqueue(() => CurrentState.OnNetworkConnectionDown()));
            messageBus.OnNetworkConnectionUp.Subscribe(publisherThread, m => Enqueue(() => CurrentState.OnNetworkConnectionUp()));
        }

        /// <summary>
        /// Loads the window's data, then starts the managers. Called when the window has loaded,
        /// so after sign-in and the setup wizard.
        /// </summary>
        public async Task LoadViewModelDataAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                OnViewModelWorking();

                NumberOfUnuploadableItems = await CountUnuploadableItemsAsync(cancellationToken);
                SubscriptionInfo = await m_UsersService.GetSubscriptionAsync(cancellationToken);
                StorageInfo = await m_UsersService.GetStorageAsync(cancellationToken);
            }
            catch (Exception ex)
            {
                OnViewModelError(ex);
            }
            finally
            {
                OnViewModelWorkCompleted();
            }

            // The watcher publishes changes only; a connection already down starts offline.
            if (m_ConnectionWatcher.ConnectionState == ConnectionState.Down)
                Enqueue(() => CurrentState.OnNetworkConnectionDown());
            else
                StartAllManagers();
        }

        public async Task UpdateStorageInfoAsync()
        {
            try
            {
                StorageInfo = await m_UsersService.GetStorageAsync(CancellationToken.None);
            }
            catch (Exception ex)
            {
                logger.Error("Could not read the storage info.", ex);
            }
        }

        public Task LaunchWebsiteImplementationAsync()
        {
            // The branding names the website by its host alone.
            ApplicationHelper.LaunchUrl("https://" + m_ConfigurationHelper.Website);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Opens the stored support URL, or the website where none is stored.
        /// </summary>
        public async Task LaunchSupportUrlImplementationAsync()
        {
            string supportUrl = await m_ApplicationHelper.GetSupportUrlAsync();
            if (string.IsNullOrEmpty(supportUrl))
                await LaunchWebsiteImplementationAsync();
            else
                ApplicationHelper.LaunchUrl(supportUrl);
        }

        public async Task LaunchManageAccountImplementationAsync()
        {
            ApplicationHelper.LaunchUrl((await m_SettingsService.GetWebUrlsAsync(CancellationToken.None)).AccountUrl);
        }

        /// <summary>
        /// Removes what this computer stored (settings with the sign-in, backup set, file lists)
        /// and restarts the app, which asks for sign-in and runs the setup wizard again.
        /// </summary>
        public async Task UnlinkAccountAsync()
        {
            StopAllManagers();
            await m_ApplicationHelper.DeleteApplicationSettingsAsync();
            App.RestartApp();
        }

        public void ScanBackupSetNow()
        {
            BackupManager.ScanBackupSetNow();
        }

        public void StartAllManagers()
        {
            StartManager(BackupManager);
            StartManager(UploadManager);
            StartManager(DeleteManager);
        }

        public void StopAllManagers()
        {
            StopManager(BackupManager);
            StopManager(UploadManager);
            StopManager(DeleteManager);
        }

        public void StartRestartTimer()
        {
            StartRestartTimer(RestartDelay);
        }

        /// <summary>
        /// When the time is up, CurrentState is resumed.
        /// </summary>
        public void StartRestartTimer(TimeSpan delay)
        {
            m_RestartTimer.Interval = delay.TotalMilliseconds;
            m_RestartTimer.Start();
        }

        public void StopRestartTimer()
        {
            m_RestartTimer.Stop();
        }

        private async void StartManager(IManager manager)
        {
            try
            {
                await manager.StartAsync();
            }
            catch (Exception ex)
            {
                RaiseViewModelError(ex);
                Enqueue(() => CurrentState.OnError());
            }
        }

        private async void StopManager(IManager manager)
        {
            try
            {
                await manager.StopAsync();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Runs on the publisher's thread, so the state handed on is the one just published.
        /// </summary>
        private void OnManagerStateChanged(ManagerStateChangedMessage msg)
        {
            try
            {
                if (msg.ManagerType == ManagerType.BackupManager)
                {
                    WorkingState state = BackupManager.WorkingState;
                    Enqueue(() => CurrentState.OnBackupManagerStateChanged(state));
                }
                else if (msg.ManagerType == ManagerType.Upload)
                {
                    WorkingState state = UploadManager.WorkingState;
                    Enqueue(() => CurrentState.OnUploadManagerStateChanged(state));
                }
            }
            catch (Exception ex)
            {
                // Kept from the publisher, which may be a manager's finally block.
                logger.Error(ex);
            }
        }

        /// <summary>
        /// A stop is not an error. The async state methods are waited for, so the next message
        /// meets the state they leave.
        /// </summary>
        private void OnUploadEnded(UploadEndedMessage msg)
        {
            NumberOfUnuploadableItems = Task.Run(() => CountUnuploadableItemsAsync()).Result;

            if (msg.Error != null && msg.Error.StatusCode != UploadManagerExceptionStatusCode.Cancelled)
            {
                RaiseViewModelError(msg.Error);
                Task.Run(() => CurrentState.OnUploadError(msg.Error)).Wait();
                return;
            }

            // The window went idle before the count above was read.
            if (CurrentState is Idle)
                CurrentState = Idle.GetIdleState(CurrentState);

            if (msg.Error == null && msg.UploadedItems > 0)
                m_MessageBus.OnNotification.Publish(NumberOfUnuploadableItems > 0
                    ? new UploadFinishedWithErrorsNotificationMessage()
                    : (NotificationMessage)new UploadFinishedSuccessfulyNotificationMessage());
        }

        private void OnBackupScanEnded(BackupScanEndedMessage msg)
        {
            HasMissingBackupSetNodes = Task.Run(() => m_ApplicationHelper.GetBackupSetAsync(CancellationToken.None)).Result?.LastStatus == Common.Entities.LastStatus.MissingBackupSetNode;

            if (msg.Error != null && msg.Error.StatusCode != BackupManagerExceptionStatusCode.OperationCancelled)
            {
                RaiseViewModelError(msg.Error);
                Task.Run(() => CurrentState.OnBackupScanError(msg.Error)).Wait();
            }
        }

        private void OnDeleteJobEnded(DeleteJobEndedMessage msg)
        {
            if (msg.Error != null && msg.Error.StatusCode != DeleteManagerExceptionStatusCode.Cancelled)
            {
                RaiseViewModelError(msg.Error);
                CurrentState.OnDeleteError(msg.Error);
            }
        }

        private async Task<int> CountUnuploadableItemsAsync(CancellationToken cancellationToken = default)
        {
            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                int count = await m_UploadQueueDao.CountFailedAsync(cancellationToken);
                scope.Complete();
                return count;
            }
        }

        private async Task PutFailedBackInQueueAsync()
        {
            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                await m_UploadQueueDao.PutFailedBackInQueueAsync();
                scope.Complete();
            }
        }

        private async void UpdateNextBackupScan()
        {
            try
            {
                NextBackupScan = await BackupManager.GetNextBackupScan(CancellationToken.None);
            }
            catch (Exception ex)
            {
                logger.Error("Could not read the next backup time.", ex);
            }
        }

        private void RaiseViewModelError(Exception ex)
        {
            if (m_SynchronizationContext != null)
                m_SynchronizationContext.Post(_ => OnViewModelError(ex), null);
            else
                OnViewModelError(ex);
        }

        /// <summary>
        /// Queues the action on the fiber; an exception is logged, as it would end the fiber.
        /// </summary>
        private void Enqueue(Action action)
        {
            m_Fiber.Enqueue(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            });
        }

        public override void Dispose()
        {
            m_RestartTimer.Dispose();
            m_Fiber.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// The window's and the tray's buttons: the call is queued on the fiber, so it meets the
        /// state that the bus messages before it left.
        /// </summary>
        private class StateCommand : ICommand
        {
            private readonly MainWindowViewModel m_ViewModel;
            private readonly Action m_Execute;

            public event EventHandler CanExecuteChanged { add { } remove { } }

            public StateCommand(MainWindowViewModel viewModel, Action execute)
            {
                m_ViewModel = viewModel;
                m_Execute = execute;
            }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                m_ViewModel.Enqueue(m_Execute);
            }
        }

        /// <summary>
        /// Runs a bus callback at once, on the publishing thread.
        /// </summary>
        private class PublisherThreadFiber : IFiber
        {
            public void Start()
            {
            }

            public void Enqueue(Action action)
            {
                action();
            }

            public void Dispose()
            {
            }
        }
    }
}
