/*
 * Handles the window's events while a restore is in the error state that OnRestoreError switches
 * to. A manager report other than Working stops all managers again, and network changes are
 * ignored. Pause stops the managers, resets the restart timer and moves to Paused. Resume stops
 * the timer and sets Restoring before starting the managers.
 */
using log4net;
using Mellera.OnlineBackup.Core.Managers;
using System;
using System.Threading.Tasks;

namespace Mellera.OnlineBackup.RestoreUI.ViewModels.RestoreMainWindowViewModelStates
{
    public class Error : RestoreMainWindowViewModelStateBase
    {
        internal Error(RestoreMainWindowViewModelStateBase state) : base(state)
        {
        }

        internal override async Task OnRestoreManagerStateChanged(WorkingState state)
        {
            if (state != WorkingState.Working)
            {
                await base.ViewModel.StopAllManagersAsync();
            }
        }

        internal override async Task OnNetworkConnectionDown()
        {
            await Task.FromResult<bool>(true);
        }

        internal override async Task OnNetworkConnectionUp()
        {
            await Task.FromResult<bool>(true);
        }

        internal override async Task OnPause()
        {
            await base.ViewModel.StopAllManagersAsync();
            // Every pause handler stops the restart timer and then starts it, in that order.
            base.ViewModel.StopRestartTimer();
            base.ViewModel.StartRestartTimer();
            base.ViewModel.CurrentState = new Paused(this);
        }

        internal override async Task OnResume()
        {
            base.ViewModel.StopRestartTimer();
            base.ViewModel.CurrentState = new Restoring(this);
            await ViewModel.StartAllManagersAsync();
        }
    }
}
