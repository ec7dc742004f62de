/*
 * Idle handles main-window events while no manager is working. A new state object is made from the
 * current one and assigned to ViewModel.CurrentState. Manager notifications move the window to
 * Scanning or Uploading, a network loss stops the managers and moves it to Offline, and a pause
 * moves it to Paused. GetIdleState picks between the plain idle state and IdleWithError.
 */
using Mellera.OnlineBackup.Core.Managers;

namespace Mellera.OnlineBackup.UI.ViewModels.MainViewModelStates
{
    internal class Idle : MainViewModelState
    {
        #region Constructor(s)

        internal Idle(MainViewModelState state)
            : base(state)
        {
        }

        #endregion // Constructor(s)

        /// <summary>
        /// Any backup manager activity, including Uploading, is shown as Scanning; only the upload
        /// manager's Uploading leads to the Uploading state. Other values leave the state
        /// unchanged.
        /// </summary>
        internal override void OnBackupManagerStateChanged(WorkingState state)
        {
            switch (state)
            {
                case WorkingState.Scanning:
                case WorkingState.Uploading:
                    ViewModel.CurrentState = new Scanning(this);
                    break;
            }
        }

        internal override void OnUploadManagerStateChanged(WorkingState state)
        {
            switch (state)
            {
                case WorkingState.Scanning:
                    ViewModel.CurrentState = new Scanning(this);
                    break;
                case WorkingState.Uploading:
                    ViewModel.CurrentState = new Uploading(this);
                    break;
            }
        }

        internal override void OnNetworkConnectionDown()
        {
            ViewModel.StopAllManagers();

            // The managers are stopped before the state changes to Offline.
            ViewModel.CurrentState = new Offline(this);
        }

        internal override void OnNetworkConnectionUp()
        {
        }

        internal override void OnPause()
        {
            // Paused becomes current before the managers stop, so any notifications raised while
            // stopping go to Paused.
            ViewModel.CurrentState = new Paused(this);
            ViewModel.StopAllManagers();

            // Stopping and then starting the restart timer resets it to a fresh run.
            ViewModel.StopRestartTimer();
            ViewModel.StartRestartTimer();
        }

        internal override void OnResume()
        {
            // The state is not changed here; later manager notifications choose the next state.
            ViewModel.StartAllManagers();
        }

        internal override void OnScanNow()
        {
            ViewModel.StartAllManagers();
            ViewModel.ScanBackupSetNow();
        }

        internal static Idle GetIdleState(MainViewModelState state)
        {
            // Example: 3 unuploadable items give IdleWithError, and 0 gives the plain Idle.
            if (state.ViewModel.NumberOfUnuploadableItems > 0)
                return new IdleWithError(state);
            else
                return new Idle(state);
        }
    }
}
