/*
 * Scanning handles main-window events while either manager is working. It returns to an idle state
 * only when the reporting manager has stopped and the other one also reads Stopped. An upload that
 * starts moves the window to Uploading. Pause and network loss behave as they do in the other
 * working states. Resume and ScanNow do nothing here.
 */
using Mellera.OnlineBackup.Core.Managers;

namespace Mellera.OnlineBackup.UI.ViewModels.MainViewModelStates
{
    internal class Scanning : MainViewModelState
    {
        #region Constructor(s)

        internal Scanning(MainViewModelState state)
            : base(state)
        {
        }

        #endregion // Constructor(s)

        internal override void OnBackupManagerStateChanged(WorkingState state)
        {
            switch (state)
            {
                case WorkingState.Stopped:
                    // Example: the backup manager stops while uploads are still running, so the
                    // state stays Scanning; when the upload manager later reports Stopped, the
                    // check on its line passes and the window goes idle.
                    if (ViewModel.UploadManager.WorkingState == WorkingState.Stopped)
                        ViewModel.CurrentState = Idle.GetIdleState(this);
                    break;
            }
        }

        internal override void OnUploadManagerStateChanged(WorkingState state)
        {
            switch (state)
            {
                case WorkingState.Stopped:
                    if (ViewModel.BackupManager.WorkingState == WorkingState.Stopped)
                        ViewModel.CurrentState = Idle.GetIdleState(this);
                    break;
                case WorkingState.Uploading:
                    ViewModel.CurrentState = new Uploading(this);
                    break;
            }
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
            // stopping go to Paused rather than Scanning.
            ViewModel.CurrentState = new Paused(this);
            ViewModel.StopAllManagers();

            ViewModel.StopRestartTimer();
            ViewModel.StartRestartTimer();
        }

        internal override void OnResume()
        {
        }

        internal override void OnScanNow()
        {
        }
    }
}
