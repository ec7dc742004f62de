/*
 * Handles events while the network is down, after Starting or Restoring stopped the managers. A
 * manager report other than Working stops them again, and a repeated network-down event does
 * nothing. When the network returns, the state moves to Restoring before the managers restart.
 * Pause stops the managers, resets the restart timer and moves to Paused.
 */
using log4net;
using Mellera.OnlineBackup.Core.Managers;
using System;
using System.Threading.Tasks;

namespace Mellera.OnlineBackup.RestoreUI.ViewModels.RestoreMainWindowViewModelStates
{
    public class Offline : RestoreMainWindowViewModelStateBase
    {
        internal Offline(RestoreMainWindowViewModelStateBase state) : base(state)
        {
        }

        internal override async Task OnRestoreManagerStateChanged(WorkingState state)
        {
            if (state != WorkingState.Working)
            {
                await base.ViewModel.StopAllManagersAsync();
            }
            await Task.FromResult<bool>(true);
        }

        internal override async Task OnNetworkConnectionDown()
        {
            await Task.FromResult<bool>(true);
        }

        internal override async Task OnNetworkConnectionUp()
        {
            base.ViewModel.CurrentState = new Restoring(this);
            await ViewModel.StartAllManagersAsync();
        }

        internal override async Task OnPause()
        {
            await base.ViewModel.StopAllManagersAsync();
            base.ViewModel.StopRestartTimer();
            base.ViewModel.StartRestartTimer();
            base.ViewModel.CurrentState = new Paused(this);
        }

        internal override async Task OnResume()
        {
            // Resume starts the managers but leaves Offline as the current state. Only a
            // network-up event moves to Restoring.
            await base.ViewModel.StartAllManagersAsync();
        }
    }
}
