/*
 * Starting is the first main-window state. Unlike the other states, it is built from the view
 * model, the message bus and the fiber rather than from a previous state. The first manager
 * notification chooses the next state, and a single Stopped from either manager is enough to go
 * idle without checking the other manager. ScanNow moves to idle before it starts the managers and
 * the scan, so their notifications are handled by the idle state.
 */
using Retlang.Fibers;
using Mellera.OnlineBackup.CommonUI.Messaging;
using Mellera.OnlineBackup.Core.Managers;

namespace Mellera.OnlineBackup.UI.ViewModels.MainViewModelStates
{
    public class Starting : MainViewModelState
    {
        #region Constructor(s)

        internal Starting(MainWindowViewModel viewModel, IUiMessageBus messageBus, IFiber fiber)
            : base(viewModel, messageBus, fiber)
        {
        }

        #endregion // Constructor(s)

        internal override void OnBackupManagerStateChanged(WorkingState state)
        {
            switch (state)
            {
                case WorkingState.Stopped:
                    // Unlike Scanning, there is no check of the upload manager; the first Stopped
                    // ends Starting.
                    ViewModel.CurrentState = Idle.GetIdleState(this);
                    break;
                // Backup manager activity of either kind is shown as Scanning.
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
                case WorkingState.Stopped:
                    ViewModel.CurrentState = Idle.GetIdleState(this);
                    break;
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
            // The state changes first, so the notifications that the next two calls cause are
            // handled by the idle state rather than by Starting.
            ViewModel.CurrentState = Idle.GetIdleState(this);
            ViewModel.StartAllManagers();

            ViewModel.ScanBackupSetNow();
        }
    }
}
