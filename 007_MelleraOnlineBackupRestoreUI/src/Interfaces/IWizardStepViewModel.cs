/*
 * Contract for a restore wizard step's view model: it loads data from the shared context, reports
 * whether it is shown, validates its form and runs its next-step action asynchronously with
 * cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Mellera.OnlineBackup.RestoreUI.Entities;

namespace Mellera.OnlineBackup.RestoreUI.Interfaces
{
	public interface IWizardStepViewModel : IDisposable
	{
		Task LoadViewModelDataAsync(IRestoreWizardContextObject contextObject, CancellationToken cancellationToken);
		bool ShouldBeShown();
		Task NextStepImplementationAsync(CancellationToken cancellationToken);
		bool IsFormDataValid();
	}
}
