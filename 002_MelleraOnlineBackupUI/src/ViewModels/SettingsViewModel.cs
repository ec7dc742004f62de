/*
 * Coordinates five settings tabs, each injected and exposed for binding. Loading runs the tabs one
 * after another and records each tab that finished loading; saving walks only those recorded tabs
 * in the same order, then asks the backup manager to update the schedule and signals that the work
 * is saved. Both paths mark the view model working for their duration and report any exception
 * through its error handling instead of throwing. Disposing disposes every tab.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.Core.Managers;
using Mellera.OnlineBackup.UI.ViewModels.Settings;

namespace Mellera.OnlineBackup.UI.ViewModels
{
    /// <summary>
    /// The settings dialog: loads its five tabs together and saves them together.
    /// </summary>
    public class SettingsViewModel : ViewModelBase
    {
        private readonly IApplicationHelper m_ApplicationHelper;
        private readonly IBackupManager m_BackupManager;
        private readonly IList<ISettingsSubViewModel> m_SubViewModels;
        /// <summary>
        /// Filled in load order; SaveImplementationAsync iterates this list, not m_SubViewModels.
        /// </summary>
        private readonly IList<ISettingsSubViewModel> m_LoadedSubViewModels = new List<ISettingsSubViewModel>();

        public SettingsViewModel(BackupSetViewModel backupSetViewModel,
            ScheduleViewModel scheduleViewModel,
            GeneralViewModel generalViewModel,
            AccountViewModel accountViewModel,
            ProxyViewModel proxyViewModel,
            IApplicationHelper applicationHelper,
            IBackupManager backupManager)
        {
            m_ApplicationHelper = applicationHelper;
            m_BackupManager = backupManager;
            // Each assignment inside the initializer both sets the public property and adds the
            // tab, keeping the list in tab order.
            m_SubViewModels = new List<ISettingsSubViewModel>
            {
                (BackupSetViewModel = backupSetViewModel),
                (ScheduleViewModel = scheduleViewModel),
                (GeneralViewModel = generalViewModel),
                (AccountViewModel = accountViewModel),
                (ProxyViewModel = proxyViewModel)
            };
            Save = new SaveCommand(this);
        }

        public BackupSetViewModel BackupSetViewModel { get; private set; }
        public ScheduleViewModel ScheduleViewModel { get; private set; }
        public GeneralViewModel GeneralViewModel { get; private set; }
        public AccountViewModel AccountViewModel { get; private set; }
        public ProxyViewModel ProxyViewModel { get; private set; }

        public ICommand Save { get; private set; }

        public async Task LoadViewModelDataAsync(CancellationToken cancellationToken)
        {
            try
            {
                OnViewModelWorking();
                // A tab is recorded only after its load completes; an exception stops the
                // sequence, so the failing tab and every later one stay out of the save list. For
                // example, if the general tab throws, only the backup set and schedule tabs are
                // saved.
                await BackupSetViewModel.LoadViewModelDataAsync(cancellationToken);
                m_LoadedSubViewModels.Add(BackupSetViewModel);
                // The schedule tab receives the stored schedule as an argument instead of reading
                // it itself.
                await ScheduleViewModel.LoadViewModelDataAsync(await m_ApplicationHelper.GetBackupScheduleAsync(cancellationToken), cancellationToken);
                m_LoadedSubViewModels.Add(ScheduleViewModel);
                await GeneralViewModel.LoadViewModelDataAsync(cancellationToken);
                m_LoadedSubViewModels.Add(GeneralViewModel);
                await AccountViewModel.LoadViewModelDataAsync(cancellationToken);
                m_LoadedSubViewModels.Add(AccountViewModel);
                await ProxyViewModel.LoadViewModelDataAsync(cancellationToken);
                m_LoadedSubViewModels.Add(ProxyViewModel);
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
        /// Each tab that loaded writes what it holds (one that failed to load would write its
        /// defaults over the stored settings), then the backup job is rescheduled to the saved
        /// schedule; the dialog closes once all is done.
        /// </summary>
        private async Task SaveImplementationAsync()
        {
            try
            {
                OnViewModelWorking();
                foreach (var subViewModel in m_LoadedSubViewModels)
                {
                    // Tabs are saved one at a time; a failure leaves the later tabs unsaved and
                    // skips both the reschedule and OnViewModelSaved.
                    await subViewModel.SaveImplementationAsync();
                }
                // Runs after every tab has saved, so it sees the schedule the schedule tab wrote.
                await m_BackupManager.UpdateBackupScheduleAsync();
                OnViewModelSaved();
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

        public override void Dispose()
        {
            // All five tabs are disposed, whether they loaded or not.
            foreach (var subViewModel in m_SubViewModels)
            {
                subViewModel.Dispose();
            }
            base.Dispose();
        }

        private class SaveCommand : ICommand
        {
            private readonly SettingsViewModel m_ViewModel;

            public SaveCommand(SettingsViewModel viewModel)
            {
                m_ViewModel = viewModel;
                m_ViewModel.PropertyChanged += (s, e) => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }

            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter)
            {
                // Save is offered only while IsBusy is false.
                return !m_ViewModel.IsBusy;
            }

            public async void Execute(object parameter)
            {
                // SaveImplementationAsync catches its own exceptions, so none escape this async
                // void handler.
                await m_ViewModel.SaveImplementationAsync();
            }
        }
    }
}
