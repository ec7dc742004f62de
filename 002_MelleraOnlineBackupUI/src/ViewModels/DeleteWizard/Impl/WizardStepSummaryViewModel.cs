/*
 * Final delete-wizard step that shows the count and total size of the items chosen on the previous
 * step, then deletes them on the server one by one when the wizard moves past it.
 * LoadViewModelDataAsync reads FilesToDelete from the shared context and fills the totals.
 * NextStepImplementationAsync creates a cancellation source, runs DeleteDeleteItemsOnServer and
 * reports the outcome as saved, cancelled or failed. For each item the server delete is followed
 * by a Delete entry in the transfer history, saved in its own transaction, and then by a progress
 * step that the view reads through ItemsLeftToDelete. Dispose or the finalizer cancels a delete in
 * progress.
 */
using log4net;
using Mellera.Api4.Wrapper.Services;
using Mellera.OnlineBackup.Common;
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Logging;
using Mellera.OnlineBackup.CommonUI.Utils;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;

namespace Mellera.OnlineBackup.UI.ViewModels.DeleteWizard.Impl
{
    public class WizardStepSummaryViewModel : ViewModelBase, IDisposable, IDeleteWizardStepViewModel
    {
        #region Privates
        private IDeleteWizardContextObject m_ContextObject;
        private CancellationTokenSource m_CancellationTokenSource;
        private readonly IFilesService m_FilesService;
        private readonly ITransferHistoryDao m_TransferHistoryDao;

        private bool m_IsDeleting;
        private int? m_TotalFolders;
        private int? m_TotalFiles;
        private long? m_TotalSize;
        private int m_NumberOfDeletes;
        private int m_CurrentDeleteProgress;

        #endregion Privates

        #region Properties

        public bool IsDeleting
        {
            get { return m_IsDeleting; }
            set
            {
                m_IsDeleting = value;
                RaisePropertyChanged(() => IsDeleting);
            }
        }

        public int NumberOfDeletes
        {
            get { return m_NumberOfDeletes; }
            set
            {
                m_NumberOfDeletes = value;
                RaisePropertyChanged(() => NumberOfDeletes);
                RaisePropertyChanged(() => ItemsLeftToDelete);
            }
        }

        public int CurrentDeleteProgress
        {
            get { return m_CurrentDeleteProgress; }
            set
            {
                m_CurrentDeleteProgress = value;
                RaisePropertyChanged(() => CurrentDeleteProgress);
                RaisePropertyChanged(() => ItemsLeftToDelete);
            }
        }

        /// <summary>
        /// Computed, not stored; both the NumberOfDeletes and CurrentDeleteProgress setters raise
        /// its change. The design data of 15 and 8 shows 7 left.
        /// </summary>
        public int ItemsLeftToDelete => NumberOfDeletes - CurrentDeleteProgress;

        public int? TotalFolders
        {
            get { return m_TotalFolders; }
            set
            {
                m_TotalFolders = value;
                RaisePropertyChanged(() => TotalFolders);
            }
        }

        public int? TotalFiles
        {
            get { return m_TotalFiles; }
            set
            {
                m_TotalFiles = value;
                RaisePropertyChanged(() => TotalFiles);
            }
        }

        public long? TotalSize
        {
            get { return m_TotalSize; }
            set
            {
                m_TotalSize = value;
                RaisePropertyChanged(() => TotalSize);
            }
        }

        public IEnumerable<IDeleteItem> DeleteItems
        {
            get { return m_DeleteItems; }
            set
            {
                m_DeleteItems = value;
                RaisePropertyChanged(() => DeleteItems);
            }
        }

        private IEnumerable<IDeleteItem> m_DeleteItems = new List<IDeleteItem>();

        #endregion Properties

        /// <summary>
        /// Designer-only constructor; outside design time it throws, so runtime code must pass the
        /// files service and history DAO.
        /// </summary>
        public WizardStepSummaryViewModel()
        {
            if (!this.IsInDesignTime())
            {
                throw new ArgumentException("Design time ctor used out of design time.");
            }

            LoadDesignTimeData();
        }

        private void LoadDesignTimeData()
        {
            IsDeleting = true;
            NumberOfDeletes = 15;
            CurrentDeleteProgress = 8;
        }

        public WizardStepSummaryViewModel(IFilesService filesService, ITransferHistoryDao transferHistoryDao)
        {
            m_FilesService = filesService;
            m_TransferHistoryDao = transferHistoryDao;
        }

        public bool IsFormDataValid()
        {
            return true;
        }

        /// <summary>
        /// Runs on each load of the step and resets progress to zero. FilesToDelete is enumerated
        /// once per count and sum, so a deferred query re-reads the current check marks each time.
        /// Example: two files of 100 and 50 bytes plus a folder of size 0 give TotalFiles 2,
        /// TotalFolders 1, TotalSize 150 and NumberOfDeletes 3.
        /// </summary>
        public Task LoadViewModelDataAsync(IDeleteWizardContextObject contextObject, CancellationToken cancellationToken)
        {
            m_ContextObject = contextObject;

            DeleteItems = m_ContextObject.FilesToDelete;

            TotalFiles = DeleteItems.Count(d => d.IsDirectory == false);
            TotalFolders = DeleteItems.Count(d => d.IsDirectory == true);
            TotalSize = DeleteItems.Sum(d => d.Size);
            CurrentDeleteProgress = 0;
            NumberOfDeletes = DeleteItems.Count();
            
            return Task.FromResult(true);
        }

        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public async Task NextStepImplementationAsync()
        {
            try
            {
                // A fresh source, not linked to any caller token, is kept in the field so Cleanup
                // can cancel the delete loop; the using block disposes it, and finally clears the
                // field.
                using (m_CancellationTokenSource = new CancellationTokenSource())
                {
                    var cancellationToken = m_CancellationTokenSource.Token;
                    OnViewModelWorking(0);

                    await DeleteDeleteItemsOnServer(m_ContextObject.FilesToDelete, cancellationToken);

                    // Reached only when every item was deleted on the server and recorded in the
                    // history.
                    OnViewModelSaved();
                }
            }
            catch (OperationCanceledException opCanceledException)
            {
                // A cancel is only logged: it is not rethrown, OnViewModelError is not called and
                // OnViewModelSaved is skipped, while items deleted before the cancel stay deleted.
                logger.Info("User abort.", opCanceledException);
            }
            catch (Exception exception)
            {
                OnViewModelError(exception);
                // Rethrown so that the wizard's Finish does not report the delete as done.
                throw;
            }
            finally
            {
                m_CancellationTokenSource = null;
                OnViewModelWorkCompleted();
            }
        }

        public Task<bool> ShouldBeShownAsync()
        {
            return Task.FromResult(true);
        }

        private async Task DeleteDeleteItemsOnServer(IEnumerable<IDeleteItem> filesToDelete, CancellationToken cancellationToken)
        {
            try
            {
                IsDeleting = true;
                logger.Info($"Starting to delete {filesToDelete.Count()} items.");
                // Descending order by FullName puts a path ahead of any shorter path that is its
                // prefix, e.g. C:\A\b.txt before C:\A, so an entry inside a folder is deleted
                // before the folder entry. The count logged above comes from the parameter, while
                // the loop reads the context, which holds the same sequence when called from
                // NextStepImplementationAsync.
                foreach (var item in (m_ContextObject.FilesToDelete.OrderByDescending(f => f.FullName)))
                {
                    logger.Info($"Deleting file Id: {item.RemoteId} Remote path: {item.RemotePath}");
                    // A failure here stops the loop: earlier items stay deleted and recorded, this
                    // item gets no history entry, and the exception propagates to
                    // NextStepImplementationAsync.
                    await m_FilesService.DeletePathAsync(item.RemoteId, cancellationToken);

                    await AddTransferToHistory(item, cancellationToken);

                    // Incremented only after the history save, so progress counts items that were
                    // both deleted and recorded.
                    CurrentDeleteProgress++;
                }
            }
            finally
            {
                // Cleared in finally so the view leaves the deleting state on success, failure or
                // cancel.
                IsDeleting = false;
            }
        }

        /// <summary>
        /// Each item gets its own transaction; if SaveAsync throws, Complete is skipped and
        /// disposing the scope rolls the save back, while the server delete has already happened.
        /// </summary>
        private async Task AddTransferToHistory(IDeleteItem item, CancellationToken cancellationToken)
        {
            var historyItem = new UploadHistoryItem(item);
            // The scope flows across the await, so it stays valid wherever the save resumes.
            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                await m_TransferHistoryDao.SaveAsync(historyItem, cancellationToken);
                scope.Complete();
            }
        }

        #region IDisposable && Cleanup

        // Invoke cleanup when garbage collection runs.
        // if .dispose is called first gc wont run this one.
        ~WizardStepSummaryViewModel()
        {
            Cleanup();
        }

        //Call cleanup code explicitly from dispose and unloaded events.
        private void Cleanup()
        {
            try
            {
                // The field is null outside NextStepImplementationAsync, so only a running delete
                // is cancelled; exceptions are swallowed because this also runs from the
                // finalizer.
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
        /// Synchronized locks on this instance, so concurrent Dispose calls cannot both pass the
        /// m_Disposed check.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public override void Dispose()
        {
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
        #endregion IDisposable && Cleanup

        /// <summary>
        /// Turns a deleted item into a transfer-history record with Id 0, the item's FullName as
        /// path, the local time of the delete and type Delete.
        /// </summary>
        private class UploadHistoryItem : ITransferHistoryItem
        {
            #region Properties

            public int Id { get; private set; }
            public string FullPath { get; private set; }
            public bool IsDirectory { get; private set; }
            public long Size { get; private set; }
            public DateTime Time { get; private set; }
            public TransferHistoryItemType Type { get; private set; }

            #endregion Properties

            #region Ctor

            public UploadHistoryItem(IDeleteItem deleteItem)
            {
                Id = 0;
                FullPath = deleteItem.FullName;
                IsDirectory = deleteItem.IsDirectory;
                Size = deleteItem.Size;

                Time = DateTime.Now;
                Type = TransferHistoryItemType.Delete;
            }
            #endregion Ctor
        }
    }
}
