/*
 * Lets the user pick which deserted backup files to delete in the delete wizard.
 * LoadViewModelDataAsync fetches the files once through BackupHelper, publishes them as
 * DeleteItems and subscribes to each item's PropertyChanged. A check-box change then surfaces as
 * the view model's own IsChecked notification, which CheckAllCommand relays as CanExecuteChanged.
 * IsFormDataValid lets the step continue only when at least one item is checked, and
 * NextStepImplementationAsync hands the checked items to the shared wizard context for the summary
 * step. Dispose or the finalizer unsubscribes the items and cancels a load still in flight.
 */
using log4net;
using Mellera.OnlineBackup.Common;
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.Common.Logging;
using Mellera.OnlineBackup.CommonUI.Utils;
using Mellera.OnlineBackup.Core.Helpers;
using Mellera.OnlineBackup.UI.ViewModels.DeleteWizard.Extensions;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Mellera.OnlineBackup.UI.ViewModels.DeleteWizard.Impl
{
    public class WizardStepSelectFilesViewModel : ViewModelBase, IDisposable, IDeleteWizardStepViewModel
    {
        private readonly BackupHelper m_BackupHelper;

        #region Dp Properties

        /// <summary>
        /// Starts as an empty list so IsFormDataValid, the check-all actions and Cleanup can
        /// enumerate it before any load has run.
        /// </summary>
        private IEnumerable<IDeleteItem> m_DeleteItems = new List<IDeleteItem>();
        /// <summary>
        /// Non-null only while LoadViewModelDataAsync runs, so Cleanup can cancel a load in
        /// progress and does nothing otherwise.
        /// </summary>
        private CancellationTokenSource m_CancellationTokenSource;
        private IDeleteWizardContextObject m_ContextObject;

        public IEnumerable<IDeleteItem> DeleteItems
        {
            get { return m_DeleteItems; }
            set
            {
                m_DeleteItems = value;
                RaisePropertyChanged(() => DeleteItems);
            }
        }

        #endregion Dp Properties

        /// <summary>
        /// Designer-only constructor: outside design time it throws, so runtime code must use the
        /// BackupHelper constructor, which is also the only one that creates CheckAll.
        /// </summary>
        public WizardStepSelectFilesViewModel()
        {
            if (!this.IsInDesignTime())
            {
                throw new ArgumentException("Design time ctor used out of design time.");
            }

            LoadDesignTimeData();
        }

        private void LoadDesignTimeData()
        {
            this.IsBusy = true;

            DeleteItems = new List<IDeleteItem>
            {
                new DesignTimeDeleteItem {Name = @"C:\", IsDirectory = true, Parent = null}
            };
        }

        public WizardStepSelectFilesViewModel(BackupHelper backupHelper)
        {
            m_BackupHelper = backupHelper;

            CheckAll = new CheckAllCommand(this);
        }

        private bool m_IsViewModelLoaded;
        public async Task LoadViewModelDataAsync(IDeleteWizardContextObject contextObject, CancellationToken cancellationToken)
        {
            // Loading runs once per instance, so returning to this step keeps the user's current
            // check marks instead of fetching again.
            if (!m_IsViewModelLoaded)
            {
                try
                {
                    OnViewModelWorking(0);
                    m_ContextObject = contextObject;

                    // Linked so that either the caller's token or Cancel from Cleanup stops the
                    // fetch; the using block disposes the source, and finally clears the field.
                    using (m_CancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                    {
                        var innerToken = m_CancellationTokenSource.Token;

                        DeleteItems = (await m_BackupHelper.GetDesertedFilesAsync(innerToken)).ConvertToFlatDeleteItemList();
                        foreach (IDeleteItem deleteItem in DeleteItems)
                        {
                            deleteItem.PropertyChanged += DeleteItem_PropertyChanged;
                            // A cancel between subscriptions throws OperationCanceledException,
                            // which the catch below reports like any other error; items subscribed
                            // before it stay subscribed until Cleanup.
                            innerToken.ThrowIfCancellationRequested();
                        }
                    }
                }
                catch (Exception exception)
                {
                    OnViewModelError(exception);
                }
                finally
                {
                    m_CancellationTokenSource = null;
                    OnViewModelWorkCompleted();
                }

                // Set after the try block whether or not loading succeeded, so a later call does
                // not load again.
                m_IsViewModelLoaded = true;
            }
            await Task.FromResult(true);
        }

        private void DeleteItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsChecked changes are forwarded; raising them on the view model fires the
            // handler registered by CheckAllCommand, which raises CanExecuteChanged.
            if (sender is IDeleteItem && e.PropertyName == "IsChecked")
            {
                RaisePropertyChanged(e.PropertyName);
            }
        }

        public Task NextStepImplementationAsync()
        {
            // Where is deferred, so the context holds a query that is re-evaluated on each
            // enumeration and reflects IsChecked at that moment; == true skips both false and
            // null, e.g. items with true, null and false yield one item.
            m_ContextObject.FilesToDelete = DeleteItems.Where(i => i.IsChecked == true);

            return Task.FromResult(true);
        }

        public Task<bool> ShouldBeShownAsync()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Needs at least one item whose IsChecked is exactly true; an empty list is never valid.
        /// </summary>
        public bool IsFormDataValid()
        {
            return this.DeleteItems.Any(d => d.IsChecked == true);
        }

        public ICommand CheckAll { get; set; }

        private class CheckAllCommand : ICommand
        {
            private readonly WizardStepSelectFilesViewModel m_ViewModel;

            public CheckAllCommand(WizardStepSelectFilesViewModel viewModel)
            {
                m_ViewModel = viewModel;

                // Any property change on the view model, not only IsChecked, raises
                // CanExecuteChanged.
                m_ViewModel.PropertyChanged +=
                    (s, e) =>
                    {
                        if (CanExecuteChanged != null)
                        {
                            CanExecuteChanged(this, EventArgs.Empty);
                        }
                    };
            }

            public bool CanExecute(object parameter)
            {
                return m_ViewModel != null;
            }

            public event EventHandler CanExecuteChanged;

            public void Execute(object parameter)
            {
                // A parameter that converts to true clears every check box; anything else sets
                // them all, including null, which Convert.ToBoolean turns into false. A string
                // other than "True" or "False" throws FormatException.
                if (Convert.ToBoolean(parameter))
                {
                    m_ViewModel.UncheckAllImplementation();
                }
                else
                {
                    m_ViewModel.CheckAllImplementation();
                }
            }
        }

        private void CheckAllImplementation()
        {
            DeleteItems.ToList().ForEach(e =>
            {
                e.IsChecked = true;
            });
        }

        private void UncheckAllImplementation()
        {
            DeleteItems.ToList().ForEach(e =>
            {
                e.IsChecked = false;
            });
        }

        // Invoke cleanup when garbage collection runs.
        // if .dispose is called first gc wont run this one.
        ~WizardStepSelectFilesViewModel()
        {
            Cleanup();
        }

        //Call cleanup code explicitly from dispose and unloaded events.
        private void Cleanup()
        {
            // Exceptions are swallowed because this also runs from the finalizer, where an
            // escaping exception ends the process.
            try
            {
                foreach (var deleteItem in DeleteItems)
                {
                    deleteItem.PropertyChanged -= DeleteItem_PropertyChanged;
                }

                // Cancel comes before Dispose so a pending GetDesertedFilesAsync observes the
                // cancelled token.
                m_CancellationTokenSource?.Cancel();
                m_CancellationTokenSource?.Dispose();
            }
            catch { }
        }

        private bool m_Disposed;

        private bool Disposed
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            get
            {
                return this.m_Disposed;
            }
        }

        /// <summary>
        /// Synchronized locks on this instance, so concurrent Dispose calls cannot interleave the
        /// check and set of m_Disposed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public override void Dispose()
        {
            // Cleanup and SuppressFinalize run once; base.Dispose runs on every call.
            if (!m_Disposed)
            {
                Cleanup();
                m_Disposed = true;
                //prevent finalizer from running, since all unmanged resources were disposed.
                //(else gargabe collection will be a lot slower).
                System.GC.SuppressFinalize(this);
            }

            base.Dispose();
        }

        /// <summary>
        /// Placeholder item for the designer: path members return null and PropertyChanged is never
        /// raised, hence the suppressed unused-event warning.
        /// </summary>
        private class DesignTimeDeleteItem : IDeleteItem
        {
            public IEnumerable<IDeleteItem> Children { get; set; } = new List<IDeleteItem>();

            public bool? IsChecked { get; set; } = false;

            public String FullName => null;

            public String FullTreePath => null;

            public bool IsDirectory { get; set; }

            public String Location { get; set; }

            public String Name { get; set; }

            public IDeleteItem Parent { get; set; }

            public Guid RemoteId { get; set; }

            public String RemotePath => null;

            public Int64 Size { get; set; }

#pragma warning disable 67
            public event PropertyChangedEventHandler PropertyChanged;
#pragma warning restore 67

            public void UpdateCheckedState()
            {
            }
        }
    }
}
