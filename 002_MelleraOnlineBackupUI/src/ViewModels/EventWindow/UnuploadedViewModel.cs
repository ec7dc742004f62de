/*
 * Builds one path-sorted list of backup items that are not uploaded. The list has three sources:
 * failed upload-queue entries, backup-set paths that no longer exist on disk, and blacklisted
 * items. RefreshListAsync reads all sources inside one transaction scope. It wraps each entry with
 * the UnuploadedItem constructor matching its source, which fixes the item's Type, and then
 * publishes a new collection. Blacklisted items are limited to the helper's crucial reasons unless
 * ShowNonCrucial is set. A refresh runs from LoadViewModelDataAsync and from the ShowNonCrucial
 * setter. Errors are reported through OnViewModelError, and the OnViewModelWorking and
 * OnViewModelWorkCompleted calls always bracket each refresh.
 */
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Enumerators;
using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.CommonUI.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;

namespace Mellera.OnlineBackup.UI.ViewModels.EventWindow
{
    public class UnuploadedViewModel : Common.BaseClasses.ViewModelBase
    {
        #region UnuploadedItem

        //Helper class
        private class UnuploadedItem : IUnuploadedItem
        {
            #region Public properties

            public string FullPath { get; private set; }
            public bool IsDirectory { get; private set; }
            public UnuploadedItemType Type { get; }
            public BlackListReason BlackListReason { get; }

            #endregion

            #region Constructor(s)

            public UnuploadedItem(string path, bool isDirectory, UnuploadedItemType type, BlackListReason blackListReason)
            {
                FullPath = path;
                IsDirectory = isDirectory;
                Type = type;
                BlackListReason = blackListReason;
            }


            public UnuploadedItem(IUploadQueueItem uploadQueueItem)
            {
                FullPath = uploadQueueItem.Path;
                IsDirectory = uploadQueueItem.IsDirectory;
                Type = UnuploadedItemType.Failed;
                BlackListReason = BlackListReason.None;
            }

            public UnuploadedItem(IBlackListItem blackListItem)
            {
                FullPath = blackListItem.Path;
                IsDirectory = blackListItem.IsDirectory;
                Type = UnuploadedItemType.Blacklisted;
                BlackListReason = blackListItem.Reason;
            }

            public UnuploadedItem(IBackupSetItem backupSetItem)
            {
                FullPath = backupSetItem.Path;
                IsDirectory = backupSetItem.IsDirectory;
                Type = UnuploadedItemType.Missing;
                BlackListReason = BlackListReason.None;
            }

            #endregion

        }

        #endregion //UnuploadedItem

        private ObservableCollection<IUnuploadedItem> m_UnuploadedItemList = new ObservableCollection<IUnuploadedItem>();
        private bool m_ShowNonCrucial;
        private readonly IUploadQueueDao m_UploadQueueDao;
        private readonly IBlackListDao m_BlackListDao;
        private readonly IApplicationHelper m_ApplicationHelper;

        #region Public properties

        public ObservableCollection<IUnuploadedItem> UnuploadedItemList
        {
            get => m_UnuploadedItemList;
            set
            {
                m_UnuploadedItemList = value;
                RaisePropertyChanged(() => UnuploadedItemList);
            }
        }

        /// <summary>
        /// Setting this reloads the list on the thread pool and waits for it before notifying, so
        /// the list already matches the new value when the view reacts.
        /// </summary>
        public bool ShowNonCrucial
        {
            get => m_ShowNonCrucial;
            set
            {
                // The field is written before the refresh because RefreshListAsync reads
                // ShowNonCrucial to choose its blacklist filter.
                m_ShowNonCrucial = value;
                // No token is passed, so this refresh runs with the default token and cannot be
                // cancelled.
                Task.Run(() => RefreshListAsync()).Wait();
                RaisePropertyChanged(() => ShowNonCrucial);
            }
        }

        #endregion

        #region Constructor(s)

        //For design mode
        public UnuploadedViewModel()
        {
            LoadDesignTimeData();
        }

        //For runtime
        public UnuploadedViewModel(IUploadQueueDao uploadQueueDao, IBlackListDao blackListDao, IApplicationHelper applicationHelper)
        {
            m_UploadQueueDao = uploadQueueDao;
            m_BlackListDao = blackListDao;
            m_ApplicationHelper = applicationHelper;
        }

        #endregion

        #region Public functions

        internal async Task LoadViewModelDataAsync(CancellationToken cancellationToken)
        {
            await RefreshListAsync(cancellationToken);
        }

        #endregion // Public functions

        #region Private functions

        /// <summary>
        /// The default token lets the property setter call this without a token.
        /// </summary>
        private async Task RefreshListAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                OnViewModelWorking();

                List<IUploadQueueItem> uploadQueueItems = new List<IUploadQueueItem>();
                List<IBackupSetItem> missingDirs = new List<IBackupSetItem>();
                List<IBackupSetItem> missingFiles = new List<IBackupSetItem>();
                List<IBlackListItem> blacklistedItems = new List<IBlackListItem>();

                // All four reads share one ambient transaction; async flow keeps it attached
                // across the awaits.
                using (var tx = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                {
                    uploadQueueItems = (await m_UploadQueueDao.GetAllFailedAsync(100000, cancellationToken)).ToList();

                    // Existence is checked on the local file system at refresh time. File.Exists
                    // is false for a directory and Directory.Exists is false for a file, so an
                    // entry whose kind has changed also counts as missing.
                    missingDirs = (await m_ApplicationHelper.GetBackupSetAsync(cancellationToken)).IncludedPaths.Where(b => b.IsDirectory && !Directory.Exists(b.Path)).ToList();
                    // The backup set is requested again for the file query rather than reused from
                    // the line above.
                    missingFiles = (await m_ApplicationHelper.GetBackupSetAsync(cancellationToken)).IncludedPaths.Where(b => !b.IsDirectory && !File.Exists(b.Path)).ToList();

                    blacklistedItems = (await m_BlackListDao.GetAllAsync(cancellationToken)).ToList();

                    // If any read throws, the scope closes without completing and control goes to
                    // the catch, leaving the current list untouched.
                    tx.Complete();
                }

                var unuploadedItems = new List<IUnuploadedItem>();

                // Insertion order here only breaks ties, because the final list is sorted by path.
                uploadQueueItems.ForEach(u => unuploadedItems.Add(new UnuploadedItem(u)));

                missingDirs.ForEach(md => unuploadedItems.Add(new UnuploadedItem(md)));

                missingFiles.ForEach(mf => unuploadedItems.Add(new UnuploadedItem(mf)));

                if (ShowNonCrucial)
                {
                    blacklistedItems.ForEach(b => unuploadedItems.Add(new UnuploadedItem(b)));
                }
                else
                {
                    // Only reasons in CrucialReasonsList pass. For example, an item blacklisted
                    // with InSystemFolder is listed only if that reason is in the helper's list or
                    // ShowNonCrucial is true.
                    blacklistedItems.Where(b => m_ApplicationHelper.CrucialReasonsList.Contains(b.Reason)).ToList().ForEach(b => unuploadedItems.Add(new UnuploadedItem(b)));
                }

                // OrderBy is stable, so entries with equal paths keep the order failed, missing
                // directories, missing files, blacklisted.
                UnuploadedItemList = new ObservableCollection<IUnuploadedItem>(unuploadedItems.OrderBy(x => x.FullPath));
            }
            catch (Exception ex)
            {
                OnViewModelError(ex);
            }
            finally
            {
                // Runs after both success and error, so listeners always receive a completion
                // signal for each working signal.
                OnViewModelWorkCompleted();
            }

        }

        private void LoadDesignTimeData()
        {
            if (this.IsInDesignTime())
            {
                // The three samples cover one row for each UnuploadedItemType.
                UnuploadedItemList.Add(new UnuploadedItem(
                    @"C:\Users\John Doe\Documents\Important document",
                    true,
                    UnuploadedItemType.Failed,
                    BlackListReason.None));

                UnuploadedItemList.Add(new UnuploadedItem(
                    @"C:\Windows",
                    true,
                    UnuploadedItemType.Blacklisted,
                    BlackListReason.InSystemFolder));

                UnuploadedItemList.Add(new UnuploadedItem(
                    @"D:\Pictures",
                    true,
                    UnuploadedItemType.Missing,
                    BlackListReason.None));

                // The assignment goes through the setter, so it also starts a list refresh.
                ShowNonCrucial = true;
            }
        }

        #endregion // Private functions
    }
}
