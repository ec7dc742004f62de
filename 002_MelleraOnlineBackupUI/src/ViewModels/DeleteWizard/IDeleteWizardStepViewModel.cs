/*
 * Contract for one delete wizard step: load from the context, decide whether to show, validate the
 * form and run its next action.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mellera.OnlineBackup.UI.ViewModels.DeleteWizard
{
    public interface IDeleteWizardStepViewModel
    {
        Task LoadViewModelDataAsync(IDeleteWizardContextObject contextObject, CancellationToken cancellationToken = default);

        Task<bool> ShouldBeShownAsync();

        Task NextStepImplementationAsync();

        bool IsFormDataValid();
    }
}
