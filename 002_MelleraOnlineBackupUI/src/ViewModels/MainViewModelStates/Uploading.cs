/*
 * Uploading handles main-window events while the upload manager is uploading. It ignores backup
 * manager notifications and acts only on the upload manager. When uploads stop, it goes idle if
 * the backup manager is also Stopped and to Scanning otherwise. Pause and network loss behave as
 * in the other working states. ScanNow starts a scan without changing the state.
 */
using Mellera.OnlineBackup.Core.Managers;

namespace Mellera.OnlineBackup.UI.ViewModels.MainViewModelStates
{
    internal class Uploading : MainViewModelState
    {
        #region Constructor(s)

        internal Uploading(MainViewModelState state)
            : base(state)
        {
        }

        #endregion // Constructor(s)

        internal override void OnUploadManagerStateChanged(WorkingState state)
        {
            switch (state)
            {
                case WorkingState.Stopped:
                    // Example: uploads finish while the backup manager is still scanning, so the
                    // window moves to Scanning instead of going idle.
                    if (ViewModel.BackupManager.WorkingState == WorkingState.Stopped)
                        ViewModel.CurrentState = Idle.GetIdleState(this);
                    else
                        ViewModel.CurrentState = new Scanning(this);
                    break;
                case WorkingState.Scanning:
                    ViewModel.CurrentState = new Scanning(this);
                    break;
                // A repeated Uploading notification keeps the current state.
                case WorkingState.Uploading:
                    break;
            }
        }

        internal override void OnBackupManagerStateChanged(WorkingState state)
        {
        }

        internal override void OnNetworkConnectionDown()
        {
            ViewModel.StopAllManagers();
            ViewModel.CurrentState = new Offline(this);
        }

        internal override void OnNetworkConnectionUp()
        {
        }

        internal override void OnPause()
        {
            // Paused is made current before the managers stop, so notifications raised while
            // stopping go to Paused.
            ViewModel.CurrentState = new Paused(this);
            ViewModel.StopAllManagers();

            ViewModel.StopRestartTimer();
            ViewModel.StartRestartTimer();
        }

        internal override void OnResume()
        {
            ViewModel.StartAllManagers();
        }

        internal override void OnScanNow()
        {
            ViewModel.ScanBackupSetNow();
        }
    }
}
