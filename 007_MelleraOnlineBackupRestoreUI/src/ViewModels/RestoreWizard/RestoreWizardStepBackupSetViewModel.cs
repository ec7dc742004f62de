/*
 * Wizard step in which the user picks the backup client to restore from. LoadViewModelDataAsync
 * keeps the shared wizard context and fills BackupClients from the client service. The view binds
 * SelectedBackupClient, and IsFormDataValid only checks that a client is selected.
 * NextStepImplementationAsync writes that client into the context and sets the license header from
 * its Id, so it must run after loading and once a client has been selected.
 */
using OnlineBackup.V3.Common.Utils.Container;
using Mellera.Api4.Wrapper.Configuration;
using Mellera.Api4.Wrapper.Entities;
using Mellera.Api4.Wrapper.Extensions;
using Mellera.Api4.Wrapper.Services;
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.CommonUI.Utils;
using Mellera.OnlineBackup.RestoreUI.Entities;
using Mellera.OnlineBackup.RestoreUI.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace Mellera.OnlineBackup.RestoreUI.ViewModels.RestoreWizard
{
    public class RestoreWizardStepBackupSetViewModel : ViewModelBase, IWizardStepViewModel
    {
        #region Private Members 
        private readonly IBackupClientsService m_BackupClientService;
        private readonly ServiceOptions m_ServiceOptions;
        /// <summary>
        /// Null until LoadViewModelDataAsync stores the context. NextStepImplementationAsync writes
        /// the chosen client into it.
        /// </summary>
        private IRestoreWizardContextObject m_WizardContextObject;
        private ObservableCollection<BackupClient> m_BackupClients;
        private BackupClient m_SelectedBackupClient;

        #endregion
        #region Properties

        public ObservableCollection<BackupClient> BackupClients
        {
            get
            {
                return m_BackupClients;
            }
            private set
            {
                m_BackupClients = value;
                RaisePropertyChanged(() => BackupClients);
            }
        }

        public BackupClient SelectedBackupClient
        {
            get
            {
                return m_SelectedBackupClient;
            }
            set
            {
                // Picking the same client again raises no PropertyChanged.
                if (m_SelectedBackupClient != value)
                {
                    m_SelectedBackupClient = value;
                    RaisePropertyChanged(() => SelectedBackupClient);
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Runs only in the designer and throws at run time. The service and options fields stay
        /// null here, so this instance cannot load or advance.
        /// </summary>
        public RestoreWizardStepBackupSetViewModel()
        {
            if (!this.IsInDesignTime())
            {
                throw new ArgumentException("Design time ctor used out of design time.");
            }

            LoadDesignTimeData();
        }

        public RestoreWizardStepBackupSetViewModel(IBackupClientsService backupClientService, ServiceOptions serviceOptions)
        {
            m_BackupClientService = backupClientService;
            m_ServiceOptions = serviceOptions;
        }

        #endregion

        #region Public methods


        public bool IsFormDataValid()
        {
            if (SelectedBackupClient == null)
            {
                return false;
            }

            return true;
        }

        public async Task LoadViewModelDataAsync(IRestoreWizardContextObject contextObject, CancellationToken cancellationToken)
        {
            try
            {
                OnViewModelWorking();
                // Empties the old list before the await, so a reload shows no stale clients while
                // the service call runs. The null-conditional handles the first load, when no
                // collection exists yet.
                BackupClients?.Clear();
                m_WizardContextObject = contextObject;

                BackupClients c = await m_BackupClientService.GetClientsAsync(cancellationToken);
                // Builds a new collection instead of adding to the old one, so the setter raises a
                // single change notification for BackupClients.
                this.BackupClients = new ObservableCollection<BackupClient>(c.Clients);

                // We need async here, anyway.
                await Task.FromResult(true);
            }
            finally
            {
                // Runs even when the service call fails or is cancelled, so the view never stays
                // in the working state.
                OnViewModelWorkCompleted();
            }
        }

        public async Task NextStepImplementationAsync(CancellationToken cancellationToken)
        {
            try
            {
                OnViewModelWorking();

                // Dereferences SelectedBackupClient, which is safe only when IsFormDataValid has
                // returned true. The client goes into the context first, and then its Id sets the
                // license header on the shared service options for later calls.
                m_WizardContextObject.BackupClient = SelectedBackupClient;
                m_ServiceOptions.SetLicenseHeader(SelectedBackupClient.Id);

                // We need async here, anyway.
                await Task.FromResult(true);
            }
            finally
            {
                OnViewModelWorkCompleted();
            }
        }
        /// <summary>
        /// This step is shown on every run of the wizard.
        /// </summary>
        public bool ShouldBeShown()
        {
            return true;
        }

        #endregion
        #region Private Methods
        private void LoadDesignTimeData()
        {
        }
        
        #endregion
    }
}
