/*
 * Runs when the wizard reaches its summary step. LoadViewModelDataAsync first writes a default
 * schedule and the automatic-delete values into the shared context object. It then copies the
 * values it will show into bindable properties. Until that load runs, Username, BackupName and
 * BackupSchedule stay null. The step never hides itself, never rejects input and does no work on
 * Next, because everything it decides was already stored during the load.
 */
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace Mellera.OnlineBackup.UI.ViewModels.SetupWizard.Impl
{
    /// <summary>
    /// Last setup step: puts the default schedule and the policy's automatic-delete defaults into
    /// the context object and shows the user, the backup name and the schedule.
    /// </summary>
    public class WizardStepSummaryViewModel : ViewModelBase, ISetupWizardStepViewModel
    {
        /// <summary>
        /// Supplies the default schedule and the policy-aware automatic-delete reads used in
        /// LoadViewModelDataAsync.
        /// </summary>
        private readonly IApplicationHelper m_ApplicationHelper;
        private string m_Username;
        private string m_BackupName;
        private IBackupSchedule m_BackupSchedule;

        public WizardStepSummaryViewModel(IApplicationHelper applicationHelper)
        {
            m_ApplicationHelper = applicationHelper;
        }

        public string Username
        {
            get { return m_Username; }
            set
            {
                m_Username = value;
                // Every setter notifies bindings, so values assigned during the load show up
                // without any further refresh call.
                RaisePropertyChanged(() => Username);
            }
        }

        public string BackupName
        {
            get { return m_BackupName; }
            set
            {
                m_BackupName = value;
                RaisePropertyChanged(() => BackupName);
            }
        }

        public IBackupSchedule BackupSchedule
        {
            get { return m_BackupSchedule; }
            set
            {
                m_BackupSchedule = value;
                RaisePropertyChanged(() => BackupSchedule);
            }
        }

        public async Task LoadViewModelDataAsync(ISetupWizardContextObject contextObject, CancellationToken cancellationToken = default)
        {
            // Replaces whatever schedule the context object held with a fresh default (daily at
            // 12:00) each time this step loads.
            contextObject.BackupSchedule = m_ApplicationHelper.GenerateDefaultBackupSchedule();
            // Both reads dereference contextObject.Policy, so an earlier step must have set the
            // policy. They run one after the other, each awaited before the next starts.
            contextObject.IsAutomaticDeleteActive = await m_ApplicationHelper.GetIsAutomaticDeleteActiveAsync(contextObject.Policy, cancellationToken);
            contextObject.SelectedAutomaticDeleteSetting = await m_ApplicationHelper.GetSelectedAutomaticDeleteSettingAsync(contextObject.Policy, cancellationToken);

            Username = contextObject.Username;
            // Prefers the name of an existing backup set. With no set, or a set whose Name is
            // null, the license name is shown instead.
            BackupName = contextObject.BackupSet?.Name ?? contextObject.LicenseName;
            // Read back from the context object after the assignment above, so the screen shows
            // exactly the schedule just stored there.
            BackupSchedule = contextObject.BackupSchedule;
        }

        public Task<bool> ShouldBeShownAsync(CancellationToken cancellationToken = default)
        {
            // Always true: the summary step is shown in every setup run.
            return Task.FromResult(true);
        }

        /// <summary>
        /// Everything this step sets is already in the context object.
        /// </summary>
        public Task NextStepImplementationAsync(CancellationToken cancellationToken = default)
        {
            return Task.FromResult(true);
        }

        public bool IsFormDataValid()
        {
            // Always true: there is nothing on this step to validate.
            return true;
        }
    }
}
