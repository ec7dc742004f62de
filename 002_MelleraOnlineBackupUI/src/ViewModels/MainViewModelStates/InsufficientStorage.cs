/*
 * Error variant entered when an upload reports insufficient space. Unlike Error, manager activity
 * moves it to Scanning or Uploading instead of stopping the managers; network and command handling
 * come from Error.
 */
using Mellera.OnlineBackup.Core.Managers;

namespace Mellera.OnlineBackup.UI.ViewModels.MainViewModelStates
{
    public class InsufficientStorage : Error
	{
		internal InsufficientStorage(MainViewModelState state)
			: base(state)
		{
		}

		internal override void OnBackupManagerStateChanged(WorkingState state)
		{
			switch (state)
			{
				case WorkingState.StateScanning:
				case WorkingState.StateProcessing:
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
				// Only upload processing leads to Uploading. Backup processing counts as Scanning.
				case WorkingState.StateProcessing:
				{
					ViewModel.CurrentState = new Uploading(this);
					break;
				}
			}
		}
	}
}
