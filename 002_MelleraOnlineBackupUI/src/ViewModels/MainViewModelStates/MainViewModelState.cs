/*
 * Base of the main window's state machine. Each concrete state handles manager state changes,
 * network changes and user commands, and the shared handlers here map manager exception codes to
 * the next state. Every new state is built from the one it replaces, so it inherits the view
 * model, bus and fiber, and it takes effect by being assigned to ViewModel.CurrentState.
 * Connection failures go to Offline with a five-minute restart timer. Codes that cannot recover go
 * to Error with no timer, and unlisted codes go to Error with a timer.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Retlang.Fibers;
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.Common.Exceptions;
using Mellera.OnlineBackup.Common.Messaging;
using Mellera.OnlineBackup.Common.Messaging.Messages;
using Mellera.OnlineBackup.CommonUI.Messaging;
using Mellera.OnlineBackup.CommonUI.Messaging.Messages;
using Mellera.OnlineBackup.Core.Managers;

namespace Mellera.OnlineBackup.UI.ViewModels.MainViewModelStates
{
    public abstract class MainViewModelState : ViewModelBase
	{
        private readonly IUiMessageBus m_MessageBus;
		private readonly IFiber m_Fiber;

        /// <summary>
        /// A completed task shared by all states and handed out through ReturnEmptyTask, so
        /// synchronous handlers need not create a new one on each call.
        /// </summary>
        private static readonly Task EmptyTask = Task.FromResult(true);

		internal MainWindowViewModel ViewModel { get; private set; }

		protected MainViewModelState(MainWindowViewModel viewModel, IUiMessageBus messageBus, IFiber fiber)
		{
			m_MessageBus = messageBus;
			m_Fiber = fiber;
			this.ViewModel = viewModel;
		}

		/// <summary>
		/// Every transition uses this constructor: the new state shares the old state's view model,
		/// message bus and fiber.
		/// </summary>
		protected MainViewModelState(MainViewModelState state)
			: this(state.ViewModel, state.m_MessageBus, state.m_Fiber)
		{
		}

		internal abstract void OnBackupManagerStateChanged(WorkingState state);

		internal abstract void OnUploadManagerStateChanged(WorkingState state);

		internal abstract void OnNetworkConnectionDown();

		internal abstract void OnNetworkConnectionUp();

		internal abstract void OnPause();

		internal abstract void OnResume();

		internal abstract void OnScanNow();

        protected static Task ReturnEmptyTask()
        {
            return EmptyTask;
        }

		/// <summary>
		/// This is async only because the insufficient-space branch awaits the managers; every
		/// other branch finishes synchronously.
		/// </summary>
		internal virtual async Task OnUploadError(UploadManagerException ex)
		{
			switch (ex.StatusCode)
			{
				case UploadManagerExceptionStatusCode.ConnectionFailed:
					ViewModel.StopAllManagers();
					ViewModel.CurrentState = new Offline(this);
					// Connection failures pass a five-minute interval, where the unlisted codes in
					// the default branch start the timer with no interval.
					ViewModel.StartRestartTimer(TimeSpan.FromMinutes(5));
					break;
				// These codes stop everything and go to Error without starting a restart timer
				// here.
				case UploadManagerExceptionStatusCode.InvalidToken:
				case UploadManagerExceptionStatusCode.InvalidDatabase:
				case UploadManagerExceptionStatusCode.InvalidServerResponse:
				case UploadManagerExceptionStatusCode.UnknownError:
				case UploadManagerExceptionStatusCode.ServerError:
					ViewModel.StopAllManagers();
					ViewModel.CurrentState = new Error(this);
					break;
				case UploadManagerExceptionStatusCode.InsufficientSpace:
					// Only uploading stops; backup and delete are started again, so scanning and
					// deleting go on while storage is full. The state is set before the awaits, so
					// state reports raised during them reach InsufficientStorage.
					ViewModel.CurrentState = new InsufficientStorage(this);
					using (var tokenSource = new CancellationTokenSource())
					{
						await ViewModel.UploadManager.StopAsync(tokenSource.Token);
						await ViewModel.BackupManager.StartAsync(tokenSource.Token);
						await ViewModel.DeleteManager.StartAsync(tokenSource.Token);
					}
					break;
				case UploadManagerExceptionStatusCode.TrialEndedOrSubscriptionDiscontinued:
					// Only trial accounts get TrialEnded and a notification; an ended paid
					// subscription falls back to plain Error. The managers stop in both cases.
					if (ViewModel.SubscriptionInfo.IsTrial)
					{
						ViewModel.CurrentState = new TrialEnded(this);
						m_MessageBus.OnNotification.Publish(new TrialEndedNotificationMessage());
					}
					else
					{
						ViewModel.CurrentState = new Error(this);
					}

					ViewModel.StopAllManagers();
					break;
				default:
					ViewModel.CurrentState = new Error(this);
					ViewModel.StopAllManagers();
					ViewModel.StartRestartTimer();
					break;
			}
		}

		/// <summary>
		/// Mirrors OnUploadError for scan failures but stays synchronous, so it returns an already
		/// completed task.
		/// </summary>
		internal virtual Task OnBackupScanError(BackupManagerException ex)
        {
			switch (ex.StatusCode)
			{
				case BackupManagerExceptionStatusCode.ConnectionFailed:
					ViewModel.StopAllManagers();
					ViewModel.CurrentState = new Offline(this);
					ViewModel.StartRestartTimer(TimeSpan.FromMinutes(5));
					break;
				case BackupManagerExceptionStatusCode.InvalidToken:
				case BackupManagerExceptionStatusCode.ApiError:
				case BackupManagerExceptionStatusCode.FileStorageIsDamaged:
				case BackupManagerExceptionStatusCode.DatabaseIsCorrupt:
				case BackupManagerExceptionStatusCode.IoCriticalErrorInDatabase:
					ViewModel.StopAllManagers();
					ViewModel.CurrentState = new Error(this);
					break;
				case BackupManagerExceptionStatusCode.TrialEnded:
					if (ViewModel.SubscriptionInfo.IsTrial)
					{
						ViewModel.CurrentState = new TrialEnded(this);
						m_MessageBus.OnNotification.Publish(new TrialEndedNotificationMessage());
					}
					else
					{
						ViewModel.CurrentState = new Error(this);
					}

					ViewModel.StopAllManagers();
					break;
				default:
					ViewModel.CurrentState = new Error(this);
					ViewModel.StopAllManagers();
					ViewModel.StartRestartTimer();
					break;
			}

            return Task.FromResult(true);
		}

		/// <summary>
		/// Delete failures single out only a lost connection; every other code goes to Error and
		/// starts the restart timer.
		/// </summary>
		internal virtual void OnDeleteError(DeleteManagerException ex)
		{
			switch (ex.StatusCode)
			{
				case DeleteManagerExceptionStatusCode.ConnectionFailed:
					ViewModel.StopAllManagers();
					ViewModel.CurrentState = new Offline(this);
					ViewModel.StartRestartTimer(TimeSpan.FromMinutes(5));
					break;
				default:
					ViewModel.CurrentState = new Error(this);
					ViewModel.StopAllManagers();
					ViewModel.StartRestartTimer();
					break;
			}
		}

		/// <summary>
		/// Gives the same outcome as the default branches of the coded handlers: the Error state,
		/// stopped managers and a started restart timer.
		/// </summary>
		internal virtual void OnError()
		{
			ViewModel.CurrentState = new Error(this);
			ViewModel.StopAllManagers();
			ViewModel.StartRestartTimer();
		}
	}
}
