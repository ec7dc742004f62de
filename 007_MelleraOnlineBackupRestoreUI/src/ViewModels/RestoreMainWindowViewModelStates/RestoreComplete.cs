/*
 * End state reached through OnRestoreComplete. Every handler it overrides completes without
 * acting, so manager reports, network changes, pause and resume no longer affect the window.
 * Restore errors and a further completion still use the base class handlers, which can move the
 * state to Error or re-enter RestoreComplete.
 */
using log4net;
using Mellera.OnlineBackup.Core.Managers;
using System;
using System.Threading.Tasks;

namespace Mellera.OnlineBackup.RestoreUI.ViewModels.RestoreMainWindowViewModelStates
{
    public class RestoreComplete : RestoreMainWindowViewModelStateBase
    {
        internal RestoreComplete(RestoreMainWindowViewModelStateBase state) : base(state)
        {
        }

        internal override async Task OnRestoreManagerStateChanged(WorkingState state)
        {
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

        internal override async Task OnPause()
        {
            await Task.FromResult<bool>(true);
        }

        internal override async Task OnResume()
        {
            await Task.FromResult<bool>(true);
        }
    }
}
