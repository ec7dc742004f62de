/*
 * Supplies the upload queue list shown in the event window. At runtime the constructor that takes
 * IUploadQueueDao is used, and LoadViewModelDataAsync or RefreshListAsync reads the queue inside a
 * transaction and swaps in a new UploadQueueItemList. The parameterless constructor fills three
 * sample items, and only in the designer.
 */
using Mellera.OnlineBackup.Common;
using Mellera.OnlineBackup.Common.BaseClasses;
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
    public class UploadQueueViewModel : ViewModelBase
    {
        #region Properties

        public ObservableCollection<IUploadQueueItem> UploadQueueItemList
        {
            get { return m_UploadQueueItemList; }
            set
            {
                m_UploadQueueItemList = value;
                RaisePropertyChanged(() => UploadQueueItemList);
            }
        }

        private ObservableCollection<IUploadQueueItem> m_UploadQueueItemList = new ObservableCollection<IUploadQueueItem>();

        #endregion Properties

        #region Privates

        private IUploadQueueDao m_UploadQueueDao;

        #endregion Privates

        #region Constructors

        /// <summary>
        /// Outside design time the list stays empty and no DAO is set, so RefreshListAsync needs an
        /// instance built with the other constructor.
        /// </summary>
        public UploadQueueViewModel()
        {
            LoadDesignTimeData();
        }
        
        public UploadQueueViewModel(IUploadQueueDao uploadQueueDao)
        {
            m_UploadQueueDao = uploadQueueDao;
        }

        #endregion Constructors

        #region Methods

        internal async Task LoadViewModelDataAsync(CancellationToken cancellationToken)
        {
            await RefreshListAsync(cancellationToken);
        }

        internal async Task RefreshListAsync(CancellationToken cancellationToken)
        {
            IEnumerable<IUploadQueueItem> result;
            // Async flow is enabled so the ambient transaction follows the awaited read; 100000 is
            // passed to GetAllAsync as is. Complete runs only if the read succeeds, and otherwise
            // the exception propagates and the list stays unchanged.
            using (var tx = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                result = await m_UploadQueueDao.GetAllAsync(100000, cancellationToken);
                tx.Complete();
            }
            // A new collection is assigned instead of clearing the old one, so bindings get a
            // single PropertyChanged for UploadQueueItemList; code still holding the old
            // collection keeps its stale items.
            UploadQueueItemList = new ObservableCollection<IUploadQueueItem>(result);
            await Task.FromResult(true);
        }

        private void LoadDesignTimeData()
        {
            if (this.IsInDesignTime())
            {
                UploadQueueItemList.Add(new UploadQueueListItem(@"D:\Pictures\Sun.jpg", false, 561612, DateTime.Now.AddDays(2.0)));
                UploadQueueItemList.Add(new UploadQueueListItem(@"D:\Pictures\Flower.jpg", false, 6546846, DateTime.Now.AddDays(3.0)));
                UploadQueueItemList.Add(new UploadQueueListItem(@"D:\Pictures\Ball.jpg", false, 894984, DateTime.Now.AddDays(1.0)));
            }
        }

        #endregion Methods

        #region Private Class UploadQueueListItem

        /// <summary>
        /// Design-time sample item only; Id is always 0.
        /// </summary>
        private class UploadQueueListItem : IUploadQueueItem
        {
            #region Properties

            public int Id { get; private set; }
            public string Path { get; private set; }
            public bool IsDirectory { get; private set; }
            public long Size { get; private set; }
            public DateTime ModifyDate { get; private set; }

            #endregion Properties

            #region Ctor

            public UploadQueueListItem(string path, bool isDir, long size, DateTime modifyDate)
            {
                Id = 0;
                Path = path;
                IsDirectory = isDir;
                Size = size;
                ModifyDate = modifyDate;
            }

            #endregion Ctor
        }

        #endregion Private class
    }
}
