/*
 * Shows transfer history rows from a DAO as an observable collection for a view. The runtime
 * constructor stores the DAO. LoadViewModelDataAsync simply delegates to RefreshListAsync, which
 * reads inside an async-flowing transaction scope and replaces the whole collection. The
 * parameterless constructor leaves the DAO unset and adds three sample rows only in the designer,
 * so loading needs the injecting constructor.
 */
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.CommonUI.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;

namespace Mellera.OnlineBackup.UI.ViewModels.EventWindow
{
    public class UploadHistoryViewModel : Common.BaseClasses.ViewModelBase
    {
        #region TransferHistoryItem

        //Helper class
        private class TransferHistoryItem : ITransferHistoryItem
        {
            #region Public properties

            public int Id { get; private set; }
            public string FullPath { get; private set; }
            public bool IsDirectory { get; private set; }
            public long Size { get; private set; }
            public DateTime Time { get; private set; }
            public TransferHistoryItemType Type { get; private set; }

            #endregion

            #region Constructor(s)

            public TransferHistoryItem(string fullPath, bool isDirectory, long size, DateTime time, TransferHistoryItemType type)
            {
                // Sample rows are never stored, so their Id stays 0.
                Id = 0;
                FullPath = fullPath;
                IsDirectory = isDirectory;
                Size = size;
                Time = time;
                Type = type;
            }

            #endregion
        }

        #endregion //TransferHistoryItem

        private ITransferHistoryDao m_TransferHistoryDao;
        private ObservableCollection<ITransferHistoryItem> m_TransferHistory = new ObservableCollection<ITransferHistoryItem>();

        #region Public properties

        public ObservableCollection<ITransferHistoryItem> TransferHistory
        {
            get => m_TransferHistory;
            set
            {
                m_TransferHistory = value;
                // Replacing the collection raises this notification so bound views pick up the new
                // instance.
                RaisePropertyChanged(() => TransferHistory);
            }
        }

        #endregion

        #region Constructor(s)

        // For design mode
        public UploadHistoryViewModel()
        {
            LoadDesignTimeData();
        }

        // For runtime
        public UploadHistoryViewModel(ITransferHistoryDao transferHistoryDao)
        {
            m_TransferHistoryDao = transferHistoryDao;
        }

        #endregion

        #region Public functions

        internal async Task LoadViewModelDataAsync(CancellationToken cancellationToken)
        {
            await RefreshListAsync(cancellationToken);
        }

        internal async Task RefreshListAsync(CancellationToken cancellationToken)
        {
            IEnumerable<ITransferHistoryItem> list;

            // Async flow keeps the ambient transaction attached across the await so the scope can
            // be disposed after it.
            using (var tx = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                list = await m_TransferHistoryDao.GetAllAsync(1000, cancellationToken);

                // Completing commits the scope. If the read throws, the scope is disposed
                // uncommitted and the exception reaches the caller.
                tx.Complete();
            }

            // The new collection is built after the scope has closed.
            TransferHistory = new ObservableCollection<ITransferHistoryItem>(list);

            await Task.FromResult(true);
        }
        #endregion

        #region Private functions

        private void LoadDesignTimeData()
        {
            if (this.IsInDesignTime())
            {
                // Sample times are a few minutes apart, in ascending order.
                TransferHistory.Add(new TransferHistoryItem(@"D:\Pictures\Sun.jpg", false, 6551653, DateTime.Now.AddMinutes(-6), TransferHistoryItemType.None));
                TransferHistory.Add(new TransferHistoryItem(@"D:\Pictures\Flower.jpg", false, 6551653, DateTime.Now.AddMinutes(-5), TransferHistoryItemType.None));
                TransferHistory.Add(new TransferHistoryItem(@"D:\Pictures\Ball.jpg", false, 6551653, DateTime.Now.AddMinutes(-3), TransferHistoryItemType.None));
            }
        }

        #endregion // Private functions
    }
}
