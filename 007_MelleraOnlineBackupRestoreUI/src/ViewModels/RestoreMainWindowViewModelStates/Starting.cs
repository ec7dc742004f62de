/*
 * Initial state, built directly from the view model, message bus and fiber; every later state is
 * copied from it. It waits for a manager to report Working and then moves to Restoring, while
 * other reports leave it in Starting. Network loss stops the managers and moves to Offline. Pause
 * goes to Paused, and resume just starts the managers.
 */
using log4net;
using Retlang.Fibers;
using Mellera.OnlineBackup.Common.Messaging;
using Mellera.OnlineBackup.Core.Managers;
using System;
using System.Threading.Tasks;

namespace Mellera.OnlineBackup.RestoreUI.ViewModels.RestoreMainWindowViewModelStates
{
    public class Starting : RestoreMainWindowViewModelStateBase
    {
        /// <summary>
        /// This is the only state constructor that is public and the only one taking the view
        /// model, bus and fiber directly.
        /// </summary>
        public Starting(RestoreMainWindowViewModel viewModel, IMessageBus messageBus, IFiber fiber) : base(viewModel, messageBus, fiber)
        {
        }

        internal override async Task OnRestoreManagerStateChanged(WorkingState state)
        {
            if (state == WorkingState.Working)
            {
                // The first manager report of a working state moves the window into Restoring.
                base.ViewModel.CurrentState = new Restoring(this);
            }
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
