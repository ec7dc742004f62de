using log4net;
using Mellera.Api4.Wrapper.Services;
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.Common.Interfaces;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Mellera.OnlineBackup.UI.ViewModels.SetupWizard.Impl
{
    /// <summary>
    /// First setup step: restore an earlier backup of the account or skip. Shown only when the
    /// account already has backup clients. Choosing restore starts the restore client and stops the
    /// wizard (the sign-in is kept for the restore client).
    /// </summary>
    public class WizardStepRestoreViewModel : ViewModelBase, ISetupWizardStepViewModel
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IApplicationHelper m_ApplicationHelper;
        private readonly IBackupClientsService m_BackupClientsService;
        private ISetupWizardContextObject m_ContextObject;
        private bool m_HasEarlierBackups;
        private bool m_DoRestore;

        public WizardStepRestoreViewModel(IApplicationHelper applicationHelper, IBackupClientsService backupClientsService)
        {
            m_ApplicationHelper = applicationHelper;
            m_BackupClientsService = backupClientsService;
        }

        /// <summary>
        /// Bound to the restore radio button; SkipRestore is its opposite.
        /// </summary>
        public bool DoRestore
        {
            get { return m_DoRestore; }
            set
            {
                m_DoRestore = value;
                RaisePropertyChanged(() => DoRestore);
                RaisePropertyChanged(() => SkipRestore);
            }
        }

        public bool SkipRestore
        {
            get { return !m_DoRestore; }
            set { DoRestore = !value; }
        }

        public async Task LoadViewModelDataAsync(ISetupWizardContextObject contextObject, CancellationToken cancellationToken = default)
        {
            m_ContextObject = contextObject;
            var clients = await m_BackupClientsService.GetClientsAsync(cancellationToken);
            m_HasEarlierBackups = clients?.Clients != null && clients.Clients.Any();
        }

        /// <summary>
        /// Answers from the last load, since the wizard's Previous command asks this synchronously.
        /// </summary>
        public Task<bool> ShouldBeShownAsync(CancellationToken cancellationToken = default)
        {
            return Task.FromResult(m_HasEarlierBackups);
        }

        public Task NextStepImplementationAsync(CancellationToken cancellationToken = default)
        {
            if (DoRestore)
            {
                logger.Info("User chose to restore an earlier backup. Starting the restore client.");
                m_ContextObject.StartRestoreClient = true;
                m_ApplicationHelper.StartRestoreClient();
                // The setup wizard window closes on this; the wizard itself does not advance.
                OnViewModelSaved();
            }

            return Task.FromResult(true);
        }

        public bool IsFormDataValid()
        {
            return true;
        }
    }
}
