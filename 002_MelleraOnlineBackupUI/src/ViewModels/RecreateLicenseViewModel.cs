/*
 * Lets the user give the current backup set a fresh license under a chosen name, or unlink without
 * changes. LoadViewModelDataAsync reads the stored backup set into a private mutable copy and
 * shows its name. It must run before RecreateLicenseImplementation, which writes to that copy.
 * Recreating assigns a new license id, stores the set, registers the client with that id and name,
 * and sets the license header on the service options, all inside one transaction scope. Unlink
 * reports a save without touching the set.
 */
using Mellera.Api4.Wrapper.Configuration;
using Mellera.Api4.Wrapper.Extensions;
using Mellera.Api4.Wrapper.Services;
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Extensions;
using Mellera.OnlineBackup.Common.Helpers;
using Mellera.OnlineBackup.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using Mellera.OnlineBackup.CommonUI.Utils;

namespace Mellera.OnlineBackup.UI.ViewModels
{
    public class RecreateLicenseViewModel : ViewModelBase
    {
        /// <summary>
        /// Bound to the view. RegisterLicense copies it into the backup set, so an edit here
        /// becomes the registered name.
        /// </summary>
        public string BackupSetName
        {
            get
            {
                return m_BackupSetName;
            }
            set
            {
                m_BackupSetName = value;
                this.RaisePropertyChanged(() => BackupSetName);
            }
        }

        private readonly IApplicationHelper m_ApplicationHelper;
        private readonly IBackupClientsService m_BackupClientsService;
        private readonly ServiceOptions m_ServiceOptions;
        private string m_BackupSetName;
        /// <summary>
        /// Null until LoadViewModelDataAsync runs.
        /// </summary>
        private BackupSet m_BackupSet;

        public RecreateLicenseViewModel()
        {
            if (!this.IsInDesignTime())
            {
                throw new ArgumentException("Design time ctor used out of design time.");
            }

            LoadDesignTimeData();
        }

        public RecreateLicenseViewModel(
          IApplicationHelper applicationHelper,
          IBackupClientsService backupClientsService,
          ServiceOptions serviceOptions)
        {
            m_ApplicationHelper = applicationHelper;
            m_BackupClientsService = backupClientsService;
            m_ServiceOptions = serviceOptions;
        }

        /// <summary>
        /// Has no working or error wrapper, so exceptions from reading the backup set reach the
        /// caller.
        /// </summary>
        internal async Task LoadViewModelDataAsync(CancellationToken cancellationToken)
        {
            var backupSet = await m_ApplicationHelper.GetBackupSetAsync(cancellationToken);

            m_BackupSet = new BackupSet(backupSet);
            BackupSetName = m_BackupSet.Name;

            await Task.FromResult(true);
        }

        /// <summary>
        /// Only reports a save; the backup set, license and name stay as loaded.
        /// </summary>
        internal void UnlinkImplementation()
        {
            OnViewModelSaved();
        }

        internal async Task RecreateLicenseImplementation(CancellationToken cancellationToken)
        {
            try
            {
                OnViewModelWorking(0);

                await RegisterLicense(cancellationToken);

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

        /// <summary>
        /// The new id is stored locally before the client is registered with it, and the header is
        /// set last, so each later step uses the id assigned first. Any exception skips tx.Complete
        /// and reaches RecreateLicenseImplementation, which reports it instead of calling
        /// OnViewModelSaved.
        /// </summary>
        private async Task RegisterLicense(CancellationToken cancellationToken)
        {
            using (var tx = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                m_BackupSet.LicenseId = Guid.NewGuid();
                m_BackupSet.Name = BackupSetName;

                await m_ApplicationHelper.SetBackupSetAsync(m_BackupSet, cancellationToken);

                await m_BackupClientsService.RegisterClientAsync(m_BackupSet.LicenseId, m_BackupSet.Name);

                m_ServiceOptions.SetLicenseHeader(m_BackupSet.LicenseId);

                // The scope flows across the awaits. Without Complete, any enlisted work rolls back
                // on dispose.
                tx.Complete();
            }
        }

        /// <summary>
        /// Shows the machine name as the set name in the designer only.
        /// </summary>
        private void LoadDesignTimeData()
        {
            if (this.IsInDesignTime())
            {
                BackupSetName = ApplicationHelper.GetComputerName();
            }
        }

        /// <summary>
        /// Mutable copy of IBackupSet so that Name and LicenseId can change. The path lists refer
        /// to the same sequence objects as in the source set.
        /// </summary>
        private class BackupSet : IBackupSet
        {
            public BackupSet(IBackupSet backupSet)
            {
                this.Id = backupSet.Id;
                this.Name = backupSet.Name;
                this.LicenseId = backupSet.LicenseId;
                this.LastStatus = backupSet.LastStatus;
                this.ExcludedPaths = backupSet.ExcludedPaths;
                this.IncludedPaths = backupSet.IncludedPaths;
                this.LastStatus = backupSet.LastStatus;
            }

            public int Id { get; private set; }
            public string Name { get; set; }
            public Guid LicenseId { get; set; }
            public LastStatus LastStatus { get; private set; }
            public IEnumerable<IBackupSetItem> ExcludedPaths { get; private set; }
            public IEnumerable<IBackupSetItem> IncludedPaths { get; private set; }
            public DateTime LastScan { get; private set; }
        }
    }
}
