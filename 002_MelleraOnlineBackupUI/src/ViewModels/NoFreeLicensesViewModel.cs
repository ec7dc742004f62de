/*
 * Backs a dialog shown when no license is free. It offers two links, each of which opens a web
 * page and then asks the window to close. Both addresses come from the settings service and are
 * cached in fields. LoadViewModelDataAsync fills the cache ahead of time, and each launch reuses
 * the cached value or fetches it if it is still null. Any failure is reported through
 * OnViewModelError, and the window stays open.
 */
using Mellera.Api4.Wrapper.Services;
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.Common.Helpers;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Mellera.OnlineBackup.CommonUI.Utils;

namespace Mellera.OnlineBackup.UI.ViewModels
{
    public class NoFreeLicensesViewModel : ViewModelBase
    {
        /// <summary>
        /// Raised only after a URL was launched without an exception.
        /// </summary>
        public event EventHandler CloseWindowRequested;
        public ICommand LaunchManageBackupUrl { get; private set; }
        public ICommand LaunchBuyLicenseUrl { get; private set; }

        private readonly ISettingsService m_SettingsService;
        /// <summary>
        /// Both URL fields are null until fetched, and the getters fill them on first use.
        /// </summary>
        private string m_ManageBackupUrl;
        private string m_BuyLicenseUrl;

        public NoFreeLicensesViewModel()
        {
            if (!this.IsInDesignTime())
            {
                throw new ArgumentException("Design time ctor used out of design time.");
            }
        }

        public NoFreeLicensesViewModel(ISettingsService settingsService)
        {
            m_SettingsService = settingsService;
            LaunchBuyLicenseUrl = new LaunchBuyLicenseUrlCommand(this);
            LaunchManageBackupUrl = new LaunchManageBackupUrlCommand(this);
        }

        /// <summary>
        /// Prefetches both URLs with the caller's token, so the launch commands usually find them
        /// cached. Each getter calls GetWebUrlsAsync on its own, so a cold load makes two calls. If
        /// the first fetch throws, the second is not attempted, and that URL is fetched again at
        /// launch.
        /// </summary>
        internal async Task LoadViewModelDataAsync(CancellationToken cancellationToken)
        {
            try
            {
                await GetManageBackupUrlAsync(cancellationToken);
                await GetBuyLicenseUrlAsync(cancellationToken);
            }
            catch (Exception ex)
            {
                OnViewModelError(ex);
            }
            finally
            {
                OnViewModelWorkCompleted();
            }
        }

        /// <summary>
        /// Uses the cached URL when present, otherwise fetches it with no cancellation token. The
        /// close request is raised only if both the fetch and the launch succeed.
        /// </summary>
        internal async Task LaunchManageBackupUrlImplementation()
        {
            try
            {
                OnViewModelWorking(0);

                var url = await GetManageBackupUrlAsync();

                ApplicationHelper.LaunchUrl(url);
                OnCloseWindow();
            }
            catch (Exception ex)
            {
                OnViewModelError(ex);
            }
            finally
            {
                OnViewModelWorkCompleted();
            }
        }

        /// <summary>
        /// Same flow as the manage link, but the URL is the AccountUrl of the web URL settings.
        /// </summary>
        internal async Task LaunchBuyLicenseUrlImplementation()
        {
            try
            {
                OnViewModelWorking(0);

                var url = await GetBuyLicenseUrlAsync();

                ApplicationHelper.LaunchUrl(url);
                OnCloseWindow();
            }
            catch (Exception ex)
            {
                OnViewModelError(ex);
            }
            finally
            {
                OnViewModelWorkCompleted();
            }
        }

        /// <summary>
        /// Caches BackupManagementUrl. If the service returns null for it, the field stays null and
        /// the next call fetches again.
        /// </summary>
        private async Task<string> GetManageBackupUrlAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            if (m_ManageBackupUrl == null)
            {
                m_ManageBackupUrl = (await m_SettingsService.GetWebUrlsAsync(cancellationToken)).BackupManagementUrl;
            }
            return m_ManageBackupUrl;
        }

        /// <summary>
        /// Caches AccountUrl, with the same rule that null means fetch again as in
        /// GetManageBackupUrlAsync.
        /// </summary>
        private async Task<string> GetBuyLicenseUrlAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            if (m_BuyLicenseUrl == null)
            {
                m_BuyLicenseUrl = (await m_SettingsService.GetWebUrlsAsync(cancellationToken)).AccountUrl;
            }

            return m_BuyLicenseUrl;
        }

        private void OnCloseWindow()
        {
            CloseWindowRequested?.Invoke(this, EventArgs.Empty);
        }

        private class LaunchManageBackupUrlCommand : ICommand
        {
            public event EventHandler CanExecuteChanged;

            private readonly NoFreeLicensesViewModel m_ViewModel;

            public LaunchManageBackupUrlCommand(NoFreeLicensesViewModel viewModel)
            {
                m_ViewModel = viewModel;
                m_ViewModel.PropertyChanged += (s, e) =>
                {
                    CanExecuteChanged?.Invoke(this, EventArgs.Empty);
                };
            }

            /// <summary>
            /// In effect always true: the constructor already dereferences the view model, so it
            /// cannot be null here.
            /// </summary>
            public bool CanExecute(object parameter)
            {
                return m_ViewModel != null;
            }

            public async void Execute(object parameter)
            {
                await m_ViewModel.LaunchManageBackupUrlImplementation();
            }
        }

        private class LaunchBuyLicenseUrlCommand : ICommand
        {
            public event EventHandler CanExecuteChanged;

            private readonly NoFreeLicensesViewModel m_ViewModel;

            public LaunchBuyLicenseUrlCommand(NoFreeLicensesViewModel viewModel)
            {
                m_ViewModel = viewModel;
                m_ViewModel.PropertyChanged += (s, e) =>
                {
                    CanExecuteChanged?.Invoke(this, EventArgs.Empty);
                };
            }

            public bool CanExecute(object parameter)
            {
                return m_ViewModel != null;
            }

            public async void Execute(object parameter)
            {
                await m_ViewModel.LaunchBuyLicenseUrlImplementation();
            }
        }

    }
}
