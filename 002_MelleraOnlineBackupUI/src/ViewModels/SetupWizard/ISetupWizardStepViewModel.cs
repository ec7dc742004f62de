/*
 * Contract for one setup wizard step: load from the shared context object, decide whether to show,
 * validate the form and run its next action. The async calls accept a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mellera.OnlineBackup.UI.ViewModels.SetupWizard
{
    public interface ISetupWizardStepViewModel
    {
        Task LoadViewModelDataAsync(ISetupWizardContextObject contextObject, CancellationToken cancellationToken = default);

        Task<bool> ShouldBeShownAsync(CancellationToken cancellationToken = default);

        Task NextStepImplementationAsync(CancellationToken cancellationToken = default);

        bool IsFormDataValid();
    }
}
