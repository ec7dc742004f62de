using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.Common.Helpers;
using System.Threading;
using System.Threading.Tasks;

namespace Mellera.OnlineBackup.UI.ViewModels.SetupWizard.Impl
{
    /// <summary>
    /// Setup step for the licence (backup client) name, offered as the computer's name. The name
    /// is carried in the context object and becomes the backup set's name.
    /// </summary>
    public class WizardStepLicenseViewModel : ViewModelBase, ISetupWizardStepViewModel
    {
        private ISetupWizardContextObject m_ContextObject;
        private string m_LicenseName;

        public string LicenseName
        {
            get { return m_LicenseName; }
            set
            {
                m_LicenseName = value;
                RaisePropertyChanged(() => LicenseName);
            }
        }

        public Task LoadViewModelDataAsync(ISetupWizardContextObject contextObject, CancellationToken cancellationToken = default)
        {
            m_ContextObject = contextObject;
            // A name entered earlier in this run is kept when the step is shown again.
            LicenseName = string.IsNullOrEmpty(contextObject.LicenseName) ? ApplicationHelper.GetComputerName() : contextObject.LicenseName;
            return Task.FromResult(true);
        }

        public Task<bool> ShouldBeShownAsync(CancellationToken cancellationToken = default)
        {
            return Task.FromResult(true);
        }

        public Task NextStepImplementationAsync(CancellationToken cancellationToken = default)
        {
            m_ContextObject.LicenseName = LicenseName.Trim();
            return Task.FromResult(true);
        }

        public bool IsFormDataValid()
        {
            return !string.IsNullOrWhiteSpace(LicenseName);
        }
    }
}
