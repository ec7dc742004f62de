/*
 * Base for the restore window's states. Each state object holds the window view model and passes
 * it, with the message bus and fiber, to the next state through the copy constructor, so a
 * transition is written as ViewModel.CurrentState = new X(this). The abstract handlers let each
 * state decide how manager reports, network changes, pause and resume behave. Restore errors and
 * completion share the default handling defined here.
 */
using log4net;
using Retlang.Fibers;
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.Common.Exceptions;
using Mellera.OnlineBackup.Common.Messaging;
using Mellera.OnlineBackup.Core.Managers;
using System;
using System.Threading.Tasks;

namespace Mellera.OnlineBackup.RestoreUI.ViewModels.RestoreMainWindowViewModelStates
{
    public abstract class RestoreMainWindowViewModelStateBase : ViewModelBase
    {
        /// <summary>
        /// The bus and fiber are only passed along to the next state by the copy constructor; no
        /// state shown here reads them otherwise.
        /// </summary>
        private readonly IMessageBus m_MessageBus;

        private readonly IFiber m_Fiber;

        protected RestoreMainWindowViewModel ViewModel
        {
            get;
            private set;
        }

        internal RestoreMainWindowViewModelStateBase(RestoreMainWindowViewModel viewModel, IMessageBus messageBus, IFiber fiber)
        {
            m_MessageBus = messageBus;
            m_Fiber = fiber;
            ViewModel = viewModel;
        }

        internal RestoreMainWindowViewModelStateBase(RestoreMainWindowViewModelStateBase state) : this(state.ViewModel, state.m_MessageBus, state.m_Fiber)
        {
        }

        internal abstract Task OnRestoreManagerStateChanged(WorkingState state);

        internal virtual async Task OnRestoreError(RestoreManagerException ex)
        {
            // Error becomes the current state before the managers are stopped, and only then does
            // the restart timer start. OnRestoreComplete uses the opposite order and stops the
            // managers first.
            ViewModel.CurrentState = new Error(this);
            await ViewModel.StopAllManagersAsync();
            ViewModel.StartRestartTimer();
        }

        internal abstract Task OnNetworkConnectionDown();

        internal abstract Task OnNetworkConnectionUp();

        internal virtual async Task OnRestoreComplete()
        {
            // Managers are stopped before the state becomes RestoreComplete; later events are then
            // ignored.
            await ViewModel.StopAllManagersAsync();
            ViewModel.CurrentState = new RestoreComplete(this);
        }

        internal abstract Task OnPause();

        internal abstract Task OnResume();
    }
}
