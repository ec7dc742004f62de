/*
 * Loads the account details shown in settings from the users service and the stored backup set,
 * opens the account page through a command, and removes local settings to unlink.
 * LoadViewModelDataAsync fills Username, LicenseName and Capacity, each setter raising a change
 * notification for binding. Before unlinking, callers can ask IsRestoreOngoingAsync whether the
 * restore queue still holds items; UnlinkImplementation itself does not check.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using System.Windows.Input;
using log4net;
using Mellera.Api4.Wrapper.Services;
using Mellera.OnlineBackup.BaseResources;
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.Common.Extensions;
using Mellera.OnlineBackup.Common.Helpers;
using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.UI.Managers;

namespace Mellera.OnlineBackup.UI.ViewModels.Settings
{
    /// <summary>
    /// Account tab: shows the signed-in user and this computer's licence, opens the account page,
    /// and unlinks this computer. It has nothing to save.
    /// </summary>
    public class AccountViewModel : ViewModelBase, ISettingsSubViewModel
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IApplicationHelper m_ApplicationHelper;
        private readonly IUsersService m_UsersService;
        private readonly ISettingsService m_SettingsService;
        /// <summary>
        /// Read only to tell whether a restore is queued.
        /// </summary>
        private readonly IRestoreQueueDao m_RestoreQueueDao;

        private string m_Username;
        private string m_LicenseName;
        private string m_Capacity;

        public AccountViewModel(IApplicationHelper applicationHelper, IWindowManager windowManager, IUsersService usersService, ISettingsService settingsService, IRestoreQueueDao restoreQueueDao)
        {
            m_ApplicationHelper = applicationHelper;
            WindowManager = windowManager;
            m_UsersService = usersService;
            m_SettingsService = settingsService;
            m_RestoreQueueDao = restoreQueueDao;
            UpgradeAccount = new UpgradeAccountCommand(this);
        }

        public IWindowManager WindowManager { get; private set; }

        public ICommand UpgradeAccount { get; private set; }

        public string Username
        {
            get { return m_Username; }
            set
            {
                m_Username = value;
                RaisePropertyChanged(() => Username);
            }
        }

        public string LicenseName
        {
            get { return m_LicenseName; }
            set
            {
                m_LicenseName = value;
                RaisePropertyChanged(() => LicenseName);
            }
        }

        /// <summary>
        /// The storage still free, in bytes, or the unlimited label.
        /// </summary>
        public string Capacity
        {
            get { return m_Capacity; }
            set
            {
                m_Capacity = value;
                RaisePropertyChanged(() => Capacity);
            }
        }

        /// <summary>
        /// Three calls in turn; an exception from any one stops the rest and goes to the caller,
        /// leaving the properties already set as they are.
        /// </summary>
        internal async Task LoadViewModelDataAsync(CancellationToken cancellationToken)
        {
            var user = await m_UsersService.GetMeAsync(cancellationToken);
            // The friendly name wins when set; a null or empty one falls back to Username.
            Username = !string.IsNullOrEmpty(user.FriendlyUsername) ? user.FriendlyUsername : user.Username;
            // Null when no backup set is stored, through the null-conditional.
            LicenseName = (await m_ApplicationHelper.GetBackupSetAsync(cancellationToken))?.Name;
            var storage = await m_UsersService.GetStorageAsync(cancellationToken);
            // N0 groups thousands with no decimals in the current culture, so 1234567 shows as
            // 1,234,567 in en-US.
            Capacity = storage.IsUnlimited() ? PhraseHelper.UC_Account_CapacityUnlimitedLabel : string.Format("{0:N0}", storage.Available);
        }

        public Task SaveImplementationAsync(CancellationToken cancellationToken = default)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// A restore still queued would lose its settings on unlink.
        /// </summary>
        public async Task<bool> IsRestoreOngoingAsync()
        {
            // Async flow keeps the ambient transaction across the await; without it the scope
            // would not follow the continuation, and disposing it on another thread throws.
            using (var tx = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                var count = await m_RestoreQueueDao.CountAsync(CancellationToken.None);
                // Completed before the return so that disposal commits instead of rolling back;
                // the count is only read.
                tx.Complete();
                return count > 0;
            }
        }

        /// <summary>
        /// Removes this computer's settings (the sign-in with them), backup set and lists, as the
        /// main window's unlink does, then restarts the app, which asks for sign-in and runs the
        /// setup wizard again.
        /// </summary>
        public async Task UnlinkImplementation()
        {
            logger.Info("Unlinking this computer from the account.");
            // Settings are deleted before the restart so that the new process starts unlinked;
            // unlike the main window's unlink, the managers are not stopped here.
            await m_ApplicationHelper.DeleteApplicationSettingsAsync();
            App.RestartApp();
        }

        /// <summary>
        /// Errors, a failed URL lookup among them, go to OnViewModelError rather than being thrown,
        /// as the command's async void Execute could not pass them on.
        /// </summary>
        private async Task UpgradeAccountImplementation()
        {
            try
            {
                ApplicationHelper.LaunchUrl((await m_SettingsService.GetWebUrlsAsync(CancellationToken.None)).AccountUrl);
            }
            catch (Exception ex)
            {
                OnViewModelError(ex);
            }
        }

        private class UpgradeAccountCommand : ICommand
        {
            private readonly AccountViewModel m_ViewModel;

            public UpgradeAccountCommand(AccountViewModel viewModel)
            {
                m_ViewModel = viewModel;
            }

#pragma warning disable 67
            public event EventHandler CanExecuteChanged;
#pragma warning restore 67

            public bool CanExecute(object parameter)
            {
                return true;
            }

            /// <summary>
            /// async void because ICommand.Execute returns nothing; UpgradeAccountImplementation
            /// catches its own errors, so none escapes here.
            /// </summary>
            public async void Execute(object parameter)
            {
                await m_ViewModel.UpgradeAccountImplementation();
            }
        }
    }
}
