/*
 * Handles events while the restore is running; manager state reports and network-up events are
 * ignored. Losing the network stops all managers and moves to Offline, which restarts them when
 * the connection returns. Pause stops the managers, resets the restart timer and moves to Paused.
 * Resume only calls StartAllManagersAsync and keeps the state.
 */
using System.Threading.Tasks;
using Mellera.OnlineBackup.RestoreUI.ViewModels;
using Mellera.OnlineBackup.Core.Managers;
using log4net;
using System;

namespace Mellera.OnlineBackup.RestoreUI.ViewModels.RestoreMainWindowViewModelStates
{
    public class Restoring : RestoreMainWindowViewModelStateBase
    {
        internal Restoring(RestoreMainWindowViewModelStateBase state) : base(state)
        {
        }

        /// <summary>
        /// Here even non-Working reports stop nothing, unlike in Error and Offline.
        /// </summary>
        internal override async Task OnRestoreManagerStateChanged(WorkingState state)
        {
            await Task.FromResult<bool>(true);
        }

        internal override async Task OnNetworkConnectionDown()
        {
            await ViewModel.StopAllManagersAsync();
            ViewModel.CurrentState = new Offline(this);
        }

        internal override async Task OnNetworkConnectionUp()
        {
            await Task.FromResult<bool>(true);
        }

        internal override async Task OnPause()
        {
            await ViewModel.StopAllManagersAsync();
            ViewModel.StopRestartTimer();
            ViewModel.StartRestartTimer();
            ViewModel.CurrentState = new Paused(this);
        }

        internal override async Task OnResume()
        {
            await ViewModel.StartAllManagersAsync();
        }
    }
}
