/*
 * Wizard step that lists the chosen backup's remote files and folders for ticking, then turns that
 * list into the restore queue. LoadViewModelDataAsync fetches the file tree for the backup
 * client's folder, converts it to IRemoteItem objects on a worker thread and publishes it as
 * RemoteItems. NextStepImplementationAsync converts RemoteItems, together with the context's
 * destination path, into queue items and stores them on the shared wizard context object. The
 * CheckAll command ticks or unticks the top-level items. Both async steps wrap their work in
 * OnViewModelWorking and OnViewModelWorkCompleted, so completion is reported even when an
 * exception escapes.
 */
using log4net;
using Mellera.Api4.Wrapper.Entities;
using Mellera.Api4.Wrapper.Services;
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.CommonUI.Utils;
using Mellera.OnlineBackup.RestoreUI.Assemblers;
using Mellera.OnlineBackup.RestoreUI.Entities;
using Mellera.OnlineBackup.RestoreUI.Exceptions;
using Mellera.OnlineBackup.RestoreUI.Extensions;
using Mellera.OnlineBackup.RestoreUI.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Mellera.OnlineBackup.RestoreUI.ViewModels.RestoreWizard
{
    public class RestoreWizardStepFilesViewModel : ViewModelBase, IWizardStepViewModel, IDisposable
    {
        readonly IBackupClientsService m_BackupClientService;

        readonly IInternalClientService m_InternalClientService;

        private readonly static ILog logger;

        private ObservableCollection<IRemoteItem> m_RemoteItems;

        /// <summary>
        /// Set by LoadViewModelDataAsync. NextStepImplementationAsync reads the destination path
        /// and backup client from it and writes the queue back, so calling that step before a load
        /// throws NullReferenceException.
        /// </summary>
        private IRestoreWizardContextObject m_ContextObject;

        /// <summary>
        /// The setter replaces the collection and raises PropertyChanged without an equality check.
        /// CheckAllCommand listens for that event to raise CanExecuteChanged.
        /// </summary>
        public ObservableCollection<IRemoteItem> RemoteItems
        {
            get
            {
                return this.m_RemoteItems;
            }
            set
            {
                this.m_RemoteItems = value;
                base.RaisePropertyChanged<ObservableCollection<IRemoteItem>>(() => this.RemoteItems);
            }
        }

        public ICommand CheckAll
        {
            get;
            set;
        }

        static RestoreWizardStepFilesViewModel()
        {
            RestoreWizardStepFilesViewModel.logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        }

        /// <summary>
        /// Parameterless constructor for the designer. Outside design time it throws
        /// ArgumentException, and at design time it sets no services and no CheckAll command.
        /// </summary>
        public RestoreWizardStepFilesViewModel()
        {
            if (!this.IsInDesignTime())
            {
                throw new ArgumentException("Design time ctor used out of design time.");
            }
            LoadDesignTimeData();
        }

        /// <summary>
        /// Creating CheckAllCommand here subscribes it to this view model's PropertyChanged event.
        /// </summary>
        public RestoreWizardStepFilesViewModel(IBackupClientsService backupClientsService, IInternalClientService internalClientService)
        {
            m_BackupClientService = backupClientsService;
            m_InternalClientService = internalClientService;
            CheckAll = new CheckAllCommand(this);
        }

        /// <summary>
        /// Always returns true; this step adds no validation of its own.
        /// </summary>
        public bool IsFormDataValid()
        {
            return true;
        }

        public async Task LoadViewModelDataAsync(IRestoreWizardContextObject contextObject, CancellationToken cancellationToken)
        {
            try
            {
                base.OnViewModelWorking(0);
                // RemoteItems is null before the first load. On a reload, the old collection is
                // cleared before the new list is fetched.
                if (RemoteItems != null)
                {
                    RemoteItems.Clear();
                }
                m_ContextObject = contextObject;
                IEnumerable<IRemoteItem> remoteItems = await GetRemoteFilesAsync(contextObject.BackupClient, cancellationToken);
                // Strips single-root wrapper levels so the list opens at the first level that has
                // more than one entry. Example: one root holding one folder holding three files
                // shows the three files. A single file or an empty result ends the loop at once.
                while (remoteItems.Count() == 1 && remoteItems.First().IsDirectory)
                {
                    remoteItems = remoteItems.First().Children;
                }

                // A new collection is assigned rather than filled, so the setter's PropertyChanged
                // lets bindings pick up the new list.
                RemoteItems = new ObservableCollection<IRemoteItem>(remoteItems);
                await Task.FromResult<bool>(true);
            }
            finally
            {
                base.OnViewModelWorkCompleted();
            }
        }

        public async Task NextStepImplementationAsync(CancellationToken cancellationToken)
        {
            try
            {
                OnViewModelWorking(0);
                // The check below runs on each converted item's LocalPath, not on the remote
                // names.
                IEnumerable<IRestoreWizardQueueItem> restoreQueueItems = RestoreQueueItemAssembler.Convert(RemoteItems, m_ContextObject.DestinationPath, m_ContextObject.BackupClient);
                // Any LocalPath longer than 248 characters stops the step with
                // DestinationPathTooLong, and the message lists each offending item's
                // IntendedLocalPath, one per line. For example, a 249-character LocalPath fails
                // while 248 passes.
                if (restoreQueueItems.Any(r => r.LocalPath.Length > 248))
                {
                    IEnumerable<IRestoreWizardQueueItem> tooLongPathItems = (
                        from r in restoreQueueItems
                        where r.LocalPath.Length > 248
                        select r);
                    throw new RestoreWizardException(RestoreWizardExceptionStatusCode.DestinationPathTooLong, string.Concat("One or more restore files has a path, file name, or both that are too long. The fully qualified file name must be less than 260 characters, and the directory name must be less than 248 characters. Files: \n", string.Join("\n", from i in tooLongPathItems
                                                                                                                                                                                                                                                                          select i.IntendedLocalPath)));
                }
                // Reached only when every path fits; the summary step reads this queue from the
                // same context object.
                m_ContextObject.RestoreQueue = restoreQueueItems;
                await Task.FromResult<bool>(true);
            }
            finally
            {
                OnViewModelWorkCompleted();
            }
        }

        public bool ShouldBeShown()
        {
            return true;
        }

        /// <summary>
        /// Fetches the Root for the backup client's FolderId, then runs ToRemoteItem on the thread
        /// pool with the cancellation token passed on to it, so the calling thread is not held
        /// during the conversion.
        /// </summary>
        private async Task<IEnumerable<IRemoteItem>> GetRemoteFilesAsync(BackupClient backupClient, CancellationToken cancellationToken)
        {
            Root files = await m_InternalClientService.GetFileListAsync(backupClient.FolderId, cancellationToken);
            return await Task.Run<IEnumerable<IRemoteItem>>(() => files.ToRemoteItem(cancellationToken));
        }

        /// <summary>
        /// Sets IsChecked only on the top-level items, working on a ToList copy. If called before
        /// any load, RemoteItems is null and ToList throws ArgumentNullException.
        /// </summary>
        private void CheckAllImplementation()
        {
            RemoteItems.ToList().ForEach(e =>
            {
                e.IsChecked = true;
                return;
            });
        }

        private void UncheckAllImplementation()
        {
            RemoteItems.ToList().ForEach(e =>
            {
                e.IsChecked = false;
                return;
            });
        }

        private void LoadDesignTimeData()
        {
        }

        /// <summary>
        /// The command parameter picks the action: a value Convert.ToBoolean reads as true ticks
        /// the items, and a false one unticks them. For example, true or "True" checks, null or
        /// false unchecks, and a non-boolean string throws FormatException.
        /// </summary>
        private class CheckAllCommand : ICommand
        {
            private readonly RestoreWizardStepFilesViewModel m_ViewModel;

            public CheckAllCommand(RestoreWizardStepFilesViewModel viewModel)
            {
                m_ViewModel = viewModel;
                // Any property change on the view model, not only RemoteItems, re-raises
                // CanExecuteChanged.
                m_ViewModel.PropertyChanged += new PropertyChangedEventHandler((object s, PropertyChangedEventArgs e) =>
                {
                    if (CanExecuteChanged != null)
                    {
                        CanExecuteChanged(this, EventArgs.Empty);
                    }
                    return;
                });
            }

            public bool CanExecute(object parameter)
            {
                // True whenever a view model was supplied, which this constructor always does, so
                // it does not depend on whether items are loaded.
                return m_ViewModel != null;
            }

            public event EventHandler CanExecuteChanged;

            public void Execute(object parameter)
            {
                if (Convert.ToBoolean(parameter))
                {
                    m_ViewModel.CheckAllImplementation();
                    return;
                }
                m_ViewModel.UncheckAllImplementation();
            }
        }

        /// <summary>
        /// Plain IRemoteItem holder whose IsChecked starts as true; UpdateCheckedState does
        /// nothing.
        /// </summary>
        private class RemoteItem : IRemoteItem
        {
            public Guid RemoteId
            {
                get;
                set;
            }

            public IEnumerable<IRemoteItem> Children
            {
                get;
                set;
            }

            public string Name
            {
                get;
                set;
            }

            public string FullName
            {
                get;
                set;
            }

            public bool IsDirectory
            {
                get;
                set;
            }

            public IRemoteItem Parent
            {
                get;
                set;
            }

            public long Size
            {
                get;
                set;
            }

            public DateTime ModifyDate
            {
                get;
                set;
            }

            public bool? IsChecked
            {
                get;
                set;
            } = true;


            public RemoteItem()
            {
            }

            public void UpdateCheckedState()
            {
            }
        }
    }
}
