/*
 * Keeps the list of files reported as deserted for a view, together with the automatic-delete
 * switch and the quarantine period of a policy. The runtime constructor stores a DAO and an
 * application helper. LoadViewModelDataAsync must then be called: it reads both settings from the
 * helper and then refreshes the list from the DAO. The parameterless constructor leaves both
 * dependencies unset and only adds sample rows when running in the designer. The load and refresh
 * methods therefore need the injecting constructor. Every list refresh replaces the whole
 * collection and raises a property change rather than editing the collection in place.
 */
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.CommonUI.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;

namespace Mellera.OnlineBackup.UI.ViewModels.EventWindow
{
    public class DesertedFilesViewModel : Common.BaseClasses.ViewModelBase
    {
        #region DesertedFileItem

        //Helper class
        private class DesertedFileItem : IDesertedFileItem
        {
            #region Public properties

            public int Id { get; private set; }
            public Guid RemoteId { get; private set; }
            public string FullPath { get; private set; }
            public bool IsDirectory { get; private set; }
            public long Size { get; private set; }
            public DateTime DetectedDate { get; private set; }

            #endregion

            #region Constructor(s)

            public DesertedFileItem(Guid remoteId, string path, bool isDirectory, long size, DateTime deletedDate)
            {
                // Sample rows are never persisted, so Id stays 0.
                Id = 0;
                RemoteId = remoteId;
                FullPath = path;
                IsDirectory = isDirectory;
                Size = size;
                // The constructor's deletedDate argument is stored as the detection date.
                DetectedDate = deletedDate;
            }

            #endregion
        }

        #endregion //DesertedFileItem

        private readonly IDesertedFileListDao m_DesertedFileListDao;
        private readonly IApplicationHelper m_ApplicationHelper;
        private ObservableCollection<IDesertedFileItem> m_DesertedFileItemList = new ObservableCollection<IDesertedFileItem>();

        #region Public properties
        public ObservableCollection<IDesertedFileItem> DesertedFileItemList
        {
            get => m_DesertedFileItemList;
            set
            {
                m_DesertedFileItemList = value;
                // Views bound to the old collection see no item events, so this notification is
                // what makes them rebind to the new one.
                RaisePropertyChanged(() => DesertedFileItemList);
            }
        }

        private bool m_IsAutomaticDeleteActive;

        public bool IsAutomaticDeleteActive
        {
            get => m_IsAutomaticDeleteActive;
            set
            {
                m_IsAutomaticDeleteActive = value;
                RaisePropertyChanged(() => IsAutomaticDeleteActive);
            }
        }

        private TimeSpan m_QuarantineTime;

        public TimeSpan QuarantineTime
        {
            get => m_QuarantineTime;
            set
            {
                m_QuarantineTime = value;
                RaisePropertyChanged(() => QuarantineTime);
            }
        }

        #endregion

        #region Constructor(s)

        //For design mode
        public DesertedFilesViewModel()
        {
            LoadDesignTimeData();
        }

        //For runtime
        public DesertedFilesViewModel(IDesertedFileListDao desertedFileListDao, IApplicationHelper applicationHelper)
        {
            m_DesertedFileListDao = desertedFileListDao;
            m_ApplicationHelper = applicationHelper;
        }

        #endregion

        #region Public functions

        internal async Task LoadViewModelDataAsync(IPolicy policy, CancellationToken cancellationToken)
        {
            IsAutomaticDeleteActive = await m_ApplicationHelper.GetIsAutomaticDeleteActiveAsync(policy, cancellationToken);

            // The helper returns a day count that TimeSpan.FromDays converts; for example, 30
            // becomes a span of 30.00:00:00.
            var days = await m_ApplicationHelper.GetSelectedAutomaticDeleteSettingAsync(policy, cancellationToken);
            QuarantineTime = TimeSpan.FromDays(days);

            // The list refresh runs only after both settings have loaded, so an exception from the
            // helper stops the method before the DAO is queried.
            await RefreshListAsync(cancellationToken);
        }

        internal async Task RefreshListAsync(CancellationToken cancellationToken)
        {
            IEnumerable<IDesertedFileItem> list;

            // Async flow lets the ambient transaction follow the await; without it, disposing the
            // scope on another thread after the await would throw.
            using (var tx = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                list = await m_DesertedFileListDao.GetAllAsync(1000, cancellationToken);

                // Completing before disposal commits the scope. If GetAllAsync throws, the scope
                // is disposed without completing, and the exception reaches the caller because
                // nothing here catches it.
                tx.Complete();
            }

            // The collection is built after the scope has closed, from whatever enumerable the DAO
            // returned.
            DesertedFileItemList = new ObservableCollection<IDesertedFileItem>(list);
        }

        #endregion // Public functions 

        #region Private functions

        private void LoadDesignTimeData()
        {
            // The parameterless constructor is also reachable at runtime, but this check keeps it
            // empty there.
            if (this.IsInDesignTime())
            {
                DesertedFileItemList.Add(new DesertedFileItem(Guid.NewGuid(), @"D:\Pictures\Sun.jpg", false, 6565132, DateTime.Now.AddMonths(-1)));
                DesertedFileItemList.Add(new DesertedFileItem(Guid.NewGuid(), @"D:\Pictures\Flower.jpg", false, 6565132, DateTime.Now.AddMonths(-1)));
                DesertedFileItemList.Add(new DesertedFileItem(Guid.NewGuid(), @"D:\Pictures\Ball.jpg", false, 6565132, DateTime.Now.AddMonths(-1)));
            }
        }

        #endregion // Private functions
    }
}
