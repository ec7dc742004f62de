/*
 * Offline state: managers that report activity are stopped again, and scan now does nothing. A
 * restored connection or a resume returns to an idle state and starts the managers, while pause
 * switches to Paused and restarts the restart timer.
 */
using Mellera.OnlineBackup.Common.Exceptions;
using Mellera.OnlineBackup.CommonUI.Messaging.Messages;
using Mellera.OnlineBackup.Core.Managers;

namespace Mellera.OnlineBackup.UI.ViewModels.MainViewModelStates
{
    public class Offline : MainViewModelState
	{
		internal Offline(MainViewModelState state)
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
			ViewModel.CurrentState = Idle.GetIdleState(this);

			ViewModel.StartAllManagers();
		}

		internal override void OnPause()
		{
			// The timer is stopped first, so the start with no explicit interval does not run
			// alongside the five-minute timer set when going offline.
			ViewModel.CurrentState = new Paused(this);
			ViewModel.StopAllManagers();
			ViewModel.StopRestartTimer();
			ViewModel.StartRestartTimer();
		}

		internal override void OnResume()
		{
			ViewModel.CurrentState = Idle.GetIdleState(this);

			ViewModel.StartAllManagers();
		}

		internal override void OnScanNow()
		{
		}
	}
}
