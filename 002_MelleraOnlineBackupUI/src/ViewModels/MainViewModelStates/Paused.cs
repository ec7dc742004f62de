/*
 * Paused state: network changes and a repeated pause are ignored. Manager activity moves the
 * window to Scanning or Uploading, using the same mapping as InsufficientStorage. Resume shows
 * Scanning and then starts the managers, and scan now goes idle, starts the managers and asks for
 * an immediate scan.
 */
using Mellera.OnlineBackup.Common.Messaging.Messages;
using Mellera.OnlineBackup.Core.Managers;

namespace Mellera.OnlineBackup.UI.ViewModels.MainViewModelStates
{
    public class Paused : MainViewModelState
	{
		internal Paused(MainViewModelState state)
			: base(state)
		{
		}

		internal override void OnBackupManagerStateChanged(WorkingState state)
		{
			switch (state)
			{
				case WorkingState.StateProcessing:
				case WorkingState.StateScanning:
				{
					ViewModel.CurrentState = new Scanning(this);
					break;
				}
			}
		}

		internal override void OnUploadManagerStateChanged(WorkingState state)
		{
			switch (state)
			{
				case WorkingState.StateScanning:
				{
					ViewModel.CurrentState = new Scanning(this);
					break;
				}
				case WorkingState.StateProcessing:
				{
					ViewModel.CurrentState = new Uploading(this);
					break;
				}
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
		}

		internal override void OnResume()
		{
			// Scanning is set before the managers start, so any state report raised while they
			// start is handled by Scanning and not by Paused.
			ViewModel.CurrentState = new Scanning(this);

			ViewModel.StartAllManagers();
		}

		internal override void OnScanNow()
		{
			ViewModel.CurrentState = Idle.GetIdleState(this);
			ViewModel.StartAllManagers();
			ViewModel.ScanBackupSetNow();
		}
	}
}
