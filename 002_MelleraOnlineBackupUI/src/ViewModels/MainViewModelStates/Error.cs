/*
 * Error state of the main window: a manager that reports any working state other than the enum's
 * default is stopped again, and network changes are ignored. Only the pause, resume or scan-now
 * commands move the window out of this state.
 */
using Mellera.OnlineBackup.Core.Managers;

namespace Mellera.OnlineBackup.UI.ViewModels.MainViewModelStates
{
    public class Error : MainViewModelState
	{
		internal Error(MainViewModelState state)
			: base(state)
		{
		}

		internal override void OnBackupManagerStateChanged(WorkingState state)
		{
			if (state != default(WorkingState))
			{
				ViewModel.StopAllManagers();
			}
		}

		internal override void OnUploadManagerStateChanged(WorkingState state)
		{
			if (state != default(WorkingState))
			{
				ViewModel.StopAllManagers();
			}
		}

		internal override void OnNetworkConnectionDown()
		{
		}

		internal override void OnNetworkConnectionUp()
		{
		}

		internal override void OnPause()
		{
			// Paused is set before the managers stop. The restart timer is stopped and then
			// started with no explicit interval, so any countdown already running begins afresh.
			ViewModel.CurrentState = new Paused(this);
			ViewModel.StopAllManagers();
			ViewModel.StopRestartTimer();
			ViewModel.StartRestartTimer();
		}

		internal override void OnResume()
		{
			ViewModel.StopRestartTimer();
			ViewModel.CurrentState = Idle.GetIdleState(this);
			ViewModel.StartAllManagers();
		}

		internal override void OnScanNow()
		{
			ViewModel.StopRestartTimer();
			ViewModel.CurrentState = Idle.GetIdleState(this);
			ViewModel.StartAllManagers();
			ViewModel.ScanBackupSetNow();
		}
	}
}
