using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using System.Windows;
using System.Windows.Input;

using Retlang.Fibers;

using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.Common.Exceptions;
using Mellera.OnlineBackup.Common.Messaging;
using Mellera.OnlineBackup.Common.Messaging.Messages;
using Mellera.OnlineBackup.Common.Utils;
using Mellera.OnlineBackup.Core.Managers;
using Mellera.OnlineBackup.Core.Watchers;
using Mellera.OnlineBackup.RestoreUI.ViewModels.RestoreMainWindowViewModelStates;

namespace Mellera.OnlineBackup.RestoreUI.ViewModels
{
	/// <summary>
	/// The restore window: runs the restore manager over the restore queue and hands the bus
	/// messages (manager state, restore ended, network up/down) to CurrentState, which decides
	/// what to start or stop. Download progress is kept in Statistics for the window.
	/// </summary>
	public class RestoreMainWindowViewModel : ViewModelBase
	{
		/// <summary>
		/// How long a pause, an error or a dropped connection waits before the restore resumes by
		/// itself.
		/// </summary>
		private static readonly TimeSpan RestartDelay = TimeSpan.FromMinutes(5);

		private readonly IRestoreManager m_RestoreManager;
		private readonly IConnectionWatcher m_ConnectionWatcher;
		private readonly IMessageBus m_MessageBus;
		private readonly IRestoreQueueDao m_RestoreQueueDao;
		private readonly IFiber m_Fiber;
		private readonly List<IDisposable> m_Subscriptions = new List<IDisposable>();
		private Timer m_RestartTimer;
		private RestoreMainWindowViewModelStateBase m_CurrentState;
		private TransferStatisticsMessage m_Statistics;
		private Task m_Stopped = Task.CompletedTask;

		public RestoreMainWindowViewModelStateBase CurrentState
		{
			get { return m_CurrentState; }
			set
			{
				m_CurrentState = value;
				RaisePropertyChanged(() => CurrentState);
			}
		}

		/// <summary>
		/// The latest download progress: items and bytes left, and the current file.
		/// </summary>
		public TransferStatisticsMessage Statistics
		{
			get { return m_Statistics; }
			private set
			{
				m_Statistics = value;
				RaisePropertyChanged(() => Statistics);
			}
		}

		public ICommand Pause { get; private set; }
		public ICommand Resume { get; private set; }

		public RestoreMainWindowViewModel(IRestoreManager restoreManager, IConnectionWatcher connectionWatcher, IMessageBus messageBus, IRestoreQueueDao restoreQueueDao)
		{
			m_RestoreManager = restoreManager;
			m_ConnectionWatcher = connectionWatcher;
			m_MessageBus = messageBus;
			m_RestoreQueueDao = restoreQueueDao;

			// Bus messages and the restart timer are handled on the UI thread, one at a time.
			m_Fiber = new DispatcherFiber(Application.Current.Dispatcher);
			m_Fiber.Start();

			Pause = new StateCommand(this, () => CurrentState.OnPause());
			Resume = new StateCommand(this, () => CurrentState.OnResume());
		}

		/// <summary>
		/// Called when the window has loaded: listens to the bus and starts restoring.
		/// </summary>
		public async Task LoadViewModelDataAsync(CancellationToken cancellationToken)
		{
			try
			{
				m_Subscriptions.Add(m_MessageBus.OnManagerStateChanged.Subscribe(m_Fiber, OnManagerStateChanged));
				m_Subscriptions.Add(m_MessageBus.OnRestoreEnded.Subscribe(m_Fiber, OnRestoreEnded));
				m_Subscriptions.Add(m_MessageBus.OnDownloadProgressChanged.Subscribe(m_Fiber, msg => Statistics = msg));
				m_Subscriptions.Add(m_MessageBus.OnNetworkConnectionDown.Subscribe(m_Fiber, msg => HandleInState(() => CurrentState.OnNetworkConnectionDown())));
				m_Subscriptions.Add(m_MessageBus.OnNetworkConnectionUp.Subscribe(m_Fiber, msg => HandleInState(() => CurrentState.OnNetworkConnectionUp())));

				CurrentState = new Starting(this, m_MessageBus, m_Fiber);

				// The watcher publishes changes only; a connection already down starts offline.
				if (m_ConnectionWatcher.ConnectionState == ConnectionState.Down)
				{
					await CurrentState.OnNetworkConnectionDown();
				}
				else
				{
					await StartAllManagersAsync();
				}
			}
			catch (Exception ex)
			{
				OnViewModelError(ex);
			}
		}

		/// <summary>
		/// Starts once a stopped run is idle again (a start before that would be lost, as the
		/// manager's run returns at once while it is not idle); a stop that came meanwhile wins.
		/// </summary>
		public async Task StartAllManagersAsync()
		{
			Task stopped = m_Stopped;
			await stopped;
			if (stopped == m_Stopped)
				await m_RestoreManager.StartAsync();
		}

		/// <summary>
		/// Only asks the manager to stop; it puts the item it was on back in the queue and then
		/// reports RestoreEnded with a Cancelled error. m_Stopped ends when it is idle again.
		/// </summary>
		public async Task StopAllManagersAsync()
		{
			await m_RestoreManager.StopAsync();
			m_Stopped = WaitUntilIdleAsync();
		}

		/// <summary>
		/// Stops the restore and returns once the manager has put the item it was on back in the
		/// queue.
		/// </summary>
		public async Task StopAndWaitUntilIdleAsync()
		{
			StopRestartTimer();
			await StopAllManagersAsync();
			await m_Stopped;
		}

		/// <summary>
		/// Resumes the restore (CurrentState.OnResume) after RestartDelay; a new start replaces a
		/// pending one.
		/// </summary>
		public void StartRestartTimer()
		{
			StopRestartTimer();
			m_RestartTimer = new Timer(_ => m_Fiber.Enqueue(() => HandleInState(() => CurrentState.OnResume())), null, RestartDelay, Timeout.InfiniteTimeSpan);
		}

		public void StopRestartTimer()
		{
			m_RestartTimer?.Dispose();
			m_RestartTimer = null;
		}

		/// <summary>
		/// Stops the restore and empties the queue, so neither this client nor the main app picks
		/// it up again.
		/// </summary>
		public async Task CancelRestoreImplementation(CancellationToken cancellationToken)
		{
			// The manager puts its current item back before it goes idle, so the queue is emptied
			// only after that.
			await StopAndWaitUntilIdleAsync();

			using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
			{
				await m_RestoreQueueDao.EmptyQueueAsync(cancellationToken);
				scope.Complete();
			}
		}

		public void ExitApplicationImplementation()
		{
			StopRestartTimer();
			App.ExitApplication();
		}

		private async Task WaitUntilIdleAsync()
		{
			while (m_RestoreManager.WorkingState != WorkingState.Idle)
			{
				await Task.Delay(100);
			}
		}

		private void OnManagerStateChanged(ManagerStateChangedMessage msg)
		{
			if (msg.ManagerType == ManagerType.Restore)
			{
				HandleInState(() => CurrentState.OnRestoreManagerStateChanged(m_RestoreManager.WorkingState));
			}
		}

		/// <summary>
		/// A run that was stopped on purpose (pause, offline, cancel) ends with Cancelled; that is
		/// no error. Other errors go to the state and are shown by the window (which asks for a
		/// new sign-in when access was refused).
		/// </summary>
		private void OnRestoreEnded(RestoreEndedMessage msg)
		{
			if (msg.Error == null)
			{
				HandleInState(() => CurrentState.OnRestoreComplete());
			}
			else if (msg.Error.StatusCode != RestoreManagerExceptionStatusCode.Cancelled)
			{
				HandleInState(async () =>
				{
					await CurrentState.OnRestoreError(msg.Error);
					OnViewModelError(msg.Error);
				});
			}
		}

		private async void HandleInState(Func<Task> action)
		{
			try
			{
				await action();
			}
			catch (Exception ex)
			{
				OnViewModelError(ex);
			}
		}

		public override void Dispose()
		{
			StopRestartTimer();
			m_Subscriptions.ForEach(s => s.Dispose());
			m_Subscriptions.Clear();
			m_Fiber.Dispose();
			base.Dispose();
		}

		/// <summary>
		/// Pause and Resume: hand the user's choice to the current state.
		/// </summary>
		private class StateCommand : ICommand
		{
			private readonly RestoreMainWindowViewModel m_ViewModel;
			private readonly Func<Task> m_Execute;

			public event EventHandler CanExecuteChanged { add { } remove { } }

			public StateCommand(RestoreMainWindowViewModel viewModel, Func<Task> execute)
			{
				m_ViewModel = viewModel;
				m_Execute = execute;
			}

			public bool CanExecute(object parameter)
			{
				return true;
			}

			public void Execute(object parameter)
			{
				m_ViewModel.HandleInState(m_Execute);
			}
		}
	}
}
