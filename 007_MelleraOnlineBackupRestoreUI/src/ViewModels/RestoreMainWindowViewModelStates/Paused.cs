/*
 * Handles events while the user has paused the restore; the managers were stopped when this state
 * was entered. Network changes and a repeated pause are ignored, so reconnecting alone never
 * restarts the work. Resume sets Restoring first and then starts all managers.
 */
using log4net;
using Mellera.OnlineBackup.Core.Managers;
using System;
using System.Threading.Tasks;

namespace Mellera.OnlineBackup.RestoreUI.ViewModels.RestoreMainWindowViewModelStates
{
    public class Paused : RestoreMainWindowViewModelStateBase
    {
        internal Paused(RestoreMainWindowViewModelStateBase state) : base(state)
        {
        }

        internal override async Task OnRestoreManagerStateChanged(WorkingState state)
        {
            if (state == WorkingState.Working)
            {
                // A manager working again while paused moves the window back to Restoring; a
                // stopped manager going idle keeps the pause.
                base.ViewModel.CurrentState = new Restoring(this);
            }
            await Task.FromResult<bool>(true);
        }

        internal override async Task OnNetworkConnectionDown()
        {
            await Task.FromResult<bool>(true);
        }

        internal override async Task OnNetworkConnectionUp()
        {
            await Task.FromResult<bool>(true);
        }

        /// <summary>
        /// A second pause does nothing, so the restart timer is not reset again while already
        /// paused.
        /// </summary>
        internal override async Task OnPause()
        {
            await Task.FromResult<bool>(true);
        }

        internal override async Task OnResume()
        {
            // Restoring and Starting only start the managers on Resume; leaving Paused needs this
            // explicit state change as well.
            base.ViewModel.CurrentState = new Restoring(this);
            await ViewModel.StartAllManagersAsync();
        }
    }
}
