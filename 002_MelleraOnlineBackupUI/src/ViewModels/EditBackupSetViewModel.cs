/*
 * Edits a backup set by delegating loading and editing to a BackupSetConfiguratorViewModel and
 * exposing a Save command. Loading passes the backup set and token straight to the configurator,
 * wrapped in the working, error and completed notifications. Saving reads the edited set back into
 * Result and reports the save. Result stays null until a save succeeds, and disposal disposes the
 * configurator once.
 */
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Messaging;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Mellera.OnlineBackup.CommonUI.Utils;

namespace Mellera.OnlineBackup.UI.ViewModels
{
    public class EditBackupSetViewModel : ViewModelBase
    {
        public BackupSetConfiguratorViewModel BackupSetConfiguratorViewModel { get; private set; }
        public IBackupSet Result { get; private set; }

        public ICommand Save { get; private set; }

        private IMessageBus m_Bus;

        /// <summary>
        /// Designer-only constructor. It leaves Save and the configurator null.
        /// </summary>
        public EditBackupSetViewModel()
        {
            if (!this.IsInDesignTime())
            {
                throw new ArgumentException("Design time ctor used out of design time.");
            }
        }

        public EditBackupSetViewModel(IMessageBus messageBus, BackupSetConfiguratorViewModel backupSetConfiguratorViewModel)
        {
            m_Bus = messageBus;
            BackupSetConfiguratorViewModel = backupSetConfiguratorViewModel;
            Save = new SaveCommand(this);
        }

        internal async Task LoadViewModelData(IBackupSet backupSet, CancellationToken cancellationToken)
        {
            try
            {
                OnViewModelWorking(0);
                await BackupSetConfiguratorViewModel.LoadViewModelData(backupSet, cancellationToken);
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
        /// Runs synchronously. If GetBackupSet throws, Result keeps its earlier value,
        /// OnViewModelSaved is skipped and the exception goes to OnViewModelError.
        /// </summary>
        private void SaveImplementation()
        {
            try
            {
                OnViewModelWorking(0);

                Result = BackupSetConfiguratorViewModel.GetBackupSet();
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

        ~EditBackupSetViewModel()
        {
            Cleanup();
        }

        /// <summary>
        /// Failures while disposing the configurator are swallowed, so neither Dispose nor the
        /// finalizer throws.
        /// </summary>
        private void Cleanup()
        {
            try
            {
                BackupSetConfiguratorViewModel?.Dispose();
            }
            catch { }
        }

        private bool m_Disposed = false;

        private bool Disposed
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            get
            {
                return m_Disposed;
            }
        }

        /// <summary>
        /// The flag makes Cleanup and SuppressFinalize run once, however often Dispose is called.
        /// base.Dispose still runs each time.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public override void Dispose()
        {
            if (!m_Disposed)
            {
                Cleanup();
                m_Disposed = true;
                GC.SuppressFinalize(this);
            }
            base.Dispose();
        }

        private class SaveCommand : ICommand
        {
            public event EventHandler CanExecuteChanged;

            private readonly EditBackupSetViewModel m_ViewModel;

            public SaveCommand(EditBackupSetViewModel viewModel)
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

            public void Execute(object parameter)
            {
                m_ViewModel.SaveImplementation();
            }
        }
    }
}
