/*
 * Shows the stored backup set as one sorted list of rules and keeps two references: the set last
 * loaded or saved, and the set on screen. Loading reads the stored set and passes it to
 * ReloadBackupSet, which shows it and refreshes the summary; deleting a rule also hands a new set
 * to that same method. Saving compares the on-screen instance with the stored one, writes only
 * when they differ, then publishes a message on the bus. The edit command is enabled only while a
 * set is shown and the view model is not busy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using log4net;
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.Common.Messaging;
using Mellera.OnlineBackup.Common.Messaging.Messages;
using Mellera.OnlineBackup.UI.Entities;
using Mellera.OnlineBackup.UI.Managers;

namespace Mellera.OnlineBackup.UI.ViewModels.Settings
{
    /// <summary>
    /// Backup set tab: lists the stored set's rules, lets the user edit the set in the edit dialog
    /// or delete a rule, and saves the set when it was changed.
    /// </summary>
    public class BackupSetViewModel : ViewModelBase, ISettingsSubViewModel
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IApplicationHelper m_ApplicationHelper;
        private readonly IMessageBus m_MessageBus;
        /// <summary>
        /// The set as last read or written; SaveImplementationAsync compares CurrentBackupSet
        /// against this instance to decide whether to write.
        /// </summary>
        private IBackupSet m_StoredBackupSet;
        private IBackupSet m_CurrentBackupSet;
        /// <summary>
        /// Starts empty so a bound grid has a list before the first load.
        /// </summary>
        private IList<IBackupSetItem> m_BackupSetItemList = new List<IBackupSetItem>();
        private IBackupSetItem m_SelectedBackupSetItem;

        public BackupSetViewModel(IApplicationHelper applicationHelper, IMessageBus messageBus, IWindowManager windowManager, BackupSetSummaryViewModel backupSetSummaryViewModel)
        {
            m_ApplicationHelper = applicationHelper;
            m_MessageBus = messageBus;
            WindowManager = windowManager;
            BackupSetSummaryViewModel = backupSetSummaryViewModel;
            EditBackupSet = new EditBackupSetCommand(this);
        }

        public IWindowManager WindowManager { get; private set; }

        public BackupSetSummaryViewModel BackupSetSummaryViewModel { get; private set; }

        /// <summary>
        /// Asks the view (ViewModelEditAsync) to open the edit dialog, which hands the edited set
        /// back through ReloadBackupSet.
        /// </summary>
        public ICommand EditBackupSet { get; private set; }

        public IBackupSet CurrentBackupSet
        {
            get { return m_CurrentBackupSet; }
            private set
            {
                m_CurrentBackupSet = value;
                RaisePropertyChanged(() => CurrentBackupSet);
            }
        }

        public IList<IBackupSetItem> BackupSetItemList
        {
            get { return m_BackupSetItemList; }
            private set
            {
                m_BackupSetItemList = value;
                RaisePropertyChanged(() => BackupSetItemList);
            }
        }

        /// <summary>
        /// The grid's selected row, which DeleteBackupSetItemImplementation removes.
        /// </summary>
        public IBackupSetItem SelectedBackupSetItem
        {
            get { return m_SelectedBackupSetItem; }
            set
            {
                m_SelectedBackupSetItem = value;
                RaisePropertyChanged(() => SelectedBackupSetItem);
            }
        }

        internal async Task LoadViewModelDataAsync(CancellationToken cancellationToken)
        {
            // The stored set also becomes the current one, so a save right after loading finds the
            // two identical and writes nothing.
            m_StoredBackupSet = await m_ApplicationHelper.GetBackupSetAsync(cancellationToken);
            await ReloadBackupSet(m_StoredBackupSet);
        }

        public Task ReloadBackupSet(IBackupSet backupSet)
        {
            CurrentBackupSet = backupSet;
            // Included and excluded rules share one list ordered by Path, so an included "C:\Docs"
            // comes just before an excluded "C:\Docs\Temp".
            BackupSetItemList = backupSet.IncludedPaths.Concat(backupSet.ExcludedPaths).OrderBy(b => b.Path).ToList();
            BackupSetSummaryViewModel.UpdateSummary(backupSet);
            // Nothing here awaits; the completed task lets callers await this like the other load
            // steps.
            return Task.FromResult(true);
        }

        public async Task DeleteBackupSetItemImplementation()
        {
            var item = SelectedBackupSetItem;
            if (item == null)
                return;

            // A new set is built rather than the current one changed, so its instance differs from
            // the stored set and the next save writes it. The row is dropped from both lists
            // because the merged grid does not record which list it came from.
            var backupSet = new BackupSet(CurrentBackupSet)
            {
                IncludedPaths = CurrentBackupSet.IncludedPaths.Where(b => b != item).ToList(),
                ExcludedPaths = CurrentBackupSet.ExcludedPaths.Where(b => b != item).ToList()
            };
            await ReloadBackupSet(backupSet);
        }

        /// <summary>
        /// Writes the set only when it was edited in this dialog, then tells the managers.
        /// </summary>
        public async Task SaveImplementationAsync(CancellationToken cancellationToken = default)
        {
            if (CurrentBackupSet != null && CurrentBackupSet != m_StoredBackupSet)
            {
                // The stored reference moves only after the write returns, so a failed write
                // leaves the change pending for the next save.
                await m_ApplicationHelper.SetBackupSetAsync(CurrentBackupSet, cancellationToken);
                m_StoredBackupSet = CurrentBackupSet;
                logger.Info("Backup set changed.");
                m_MessageBus.OnBackupSetChanged.Publish(new EmptyMessage());
            }
        }

        private async Task EditBackupSetImplementation()
        {
            try
            {
                await OnViewModelEditAsync();
            }
            catch (Exception ex)
            {
                // Execute is async void, so an exception escaping here would reach no caller; it
                // is reported through the view model instead.
                OnViewModelError(ex);
            }
        }

        public override void Dispose()
        {
            // The summary view model is disposed together with this one.
            BackupSetSummaryViewModel?.Dispose();
            base.Dispose();
        }

        private class EditBackupSetCommand : ICommand
        {
            private readonly BackupSetViewModel m_ViewModel;

            public EditBackupSetCommand(BackupSetViewModel viewModel)
            {
                m_ViewModel = viewModel;
                // Any property change re-queries CanExecute, which covers CurrentBackupSet being
                // set by ReloadBackupSet.
                m_ViewModel.PropertyChanged += (s, e) => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }

            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter)
            {
                return m_ViewModel.CurrentBackupSet != null && !m_ViewModel.IsBusy;
            }

            public async void Execute(object parameter)
            {
                await m_ViewModel.EditBackupSetImplementation();
            }
        }
    }
}
