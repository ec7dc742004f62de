using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using System.Windows.Input;

using Mellera.Api4.Wrapper.Entities;
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.RestoreUI.Entities;
using Mellera.OnlineBackup.RestoreUI.Interfaces;
using Mellera.OnlineBackup.RestoreUI.ViewModels.RestoreWizard;

namespace Mellera.OnlineBackup.RestoreUI.ViewModels
{
	/// <summary>
	/// The restore wizard: source computer, destination, files, summary. Each step reads what the
	/// steps before it put on the shared context (the files step needs the destination, the
	/// summary the queue). Finish saves the restore queue and the licence it is restored from.
	/// </summary>
	public class RestoreWizardViewModel : ViewModelBase
	{
		/// <summary>
		/// The declared order is the navigation order and the index into the step list.
		/// </summary>
		public enum WizardStep
		{
			BackupSet,
			Destination,
			Files,
			Summary
		}

		public static readonly IList<WizardStep> WizardStepList = Enum.GetValues(typeof(WizardStep)).Cast<WizardStep>().ToList();

		private readonly IList<IWizardStepViewModel> m_SubViewModels;
		private readonly IRestoreQueueDao m_RestoreQueueDao;
		private readonly IApplicationHelper m_ApplicationHelper;
		private CancellationTokenSource m_CancellationTokenSource;
		private WizardContextObject m_ContextObject;
		private WizardStep m_ActiveWizardStep = WizardStep.BackupSet;

		public WizardStep ActiveWizardStep
		{
			get { return m_ActiveWizardStep; }
			set
			{
				m_ActiveWizardStep = value;
				RaisePropertyChanged(() => ActiveWizardStep);
				RaisePropertyChanged(() => ActiveViewModel);
			}
		}

		/// <summary>
		/// The step shown; the window picks its template by the step's type.
		/// </summary>
		public IWizardStepViewModel ActiveViewModel
		{
			get { return m_SubViewModels[(int)ActiveWizardStep]; }
		}

		public ICommand Previous { get; private set; }
		public ICommand Next { get; private set; }
		public ICommand Finish { get; private set; }

		public RestoreWizardViewModel(RestoreWizardStepBackupSetViewModel backupSetViewModel,
			RestoreWizardStepDestinationViewModel destinationViewModel,
			RestoreWizardStepFilesViewModel filesViewModel,
			RestoreWizardStepSummaryViewModel summaryViewModel,
			IRestoreQueueDao restoreQueueDao,
			IApplicationHelper applicationHelper)
		{
			m_RestoreQueueDao = restoreQueueDao;
			m_ApplicationHelper = applicationHelper;

			// Same order as WizardStep.
			m_SubViewModels = new List<IWizardStepViewModel>
			{
				backupSetViewModel,
				destinationViewModel,
				filesViewModel,
				summaryViewModel
			};

			bool IsLastStep() => ActiveWizardStep == WizardStepList.Last();

			Previous = new WizardCommand(this, () => ActiveWizardStep != WizardStepList.First(), PreviousImplementation);
			Next = new WizardCommand(this, () => !IsLastStep() && ActiveViewModel.IsFormDataValid(), NextImplementation);
			Finish = new WizardCommand(this, () => IsLastStep() && m_SubViewModels.All(v => v.IsFormDataValid()), FinishImplementation);
		}

		/// <summary>
		/// Starts over with an empty context and loads the first step.
		/// </summary>
		public async Task LoadViewModelDataAsync(CancellationToken cancellationToken)
		{
			try
			{
				OnViewModelWorking(0);
				m_CancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
				m_ContextObject = new WizardContextObject();
				ActiveWizardStep = WizardStepList.First();

				await ActiveViewModel.LoadViewModelDataAsync(m_ContextObject, m_CancellationTokenSource.Token);
			}
			catch (Exception ex)
			{
				OnViewModelError(ex);
			}
			finally
			{
				OnViewModelWorkCompleted();
			}
		}

		/// <summary>
		/// The active step commits to the context, then the next step loads from it. A step that
		/// throws (e.g. RestoreWizardException for too long paths) keeps the wizard where it is.
		/// </summary>
		private async Task NextImplementation()
		{
			try
			{
				OnViewModelWorking(0);

				await ActiveViewModel.NextStepImplementationAsync(m_CancellationTokenSource.Token);

				ActiveWizardStep = WizardStepList[(int)ActiveWizardStep + 1];

				await ActiveViewModel.LoadViewModelDataAsync(m_ContextObject, m_CancellationTokenSource.Token);
			}
			catch (Exception ex)
			{
				OnViewModelError(ex);
			}
			finally
			{
				OnViewModelWorkCompleted();
			}
		}

		private Task PreviousImplementation()
		{
			ActiveWizardStep = WizardStepList[(int)ActiveWizardStep - 1];
			return Task.CompletedTask;
		}

		/// <summary>
		/// Saves the queue built by the files step and the licence it belongs to in one
		/// transaction; the restore window then works the queue off.
		/// </summary>
		private async Task FinishImplementation()
		{
			try
			{
				OnViewModelWorking(0);

				await ActiveViewModel.NextStepImplementationAsync(m_CancellationTokenSource.Token);

				using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
				{
					await m_RestoreQueueDao.SaveAsync(m_ContextObject.RestoreQueue, m_CancellationTokenSource.Token);
					await m_ApplicationHelper.SetRestoreLicenseIdAsync(m_ContextObject.BackupClient.Id, m_CancellationTokenSource.Token);
					scope.Complete();
				}

				OnViewModelSaved();
			}
			catch (Exception ex)
			{
				OnViewModelError(ex);
			}
			finally
			{
				OnViewModelWorkCompleted();
			}
		}

		public override void Dispose()
		{
			try
			{
				m_CancellationTokenSource?.Cancel();
				m_CancellationTokenSource?.Dispose();

				foreach (var item in m_SubViewModels)
				{
					item.Dispose();
				}
			}
			catch { }
			base.Dispose();
		}

		/// <summary>
		/// Disabled while the wizard is busy; re-checked on every property change of the wizard
		/// and of its steps, since a step's input decides whether it is valid.
		/// </summary>
		private class WizardCommand : ICommand
		{
			public event EventHandler CanExecuteChanged;

			private readonly RestoreWizardViewModel m_ViewModel;
			private readonly Func<bool> m_CanExecute;
			private readonly Func<Task> m_Execute;

			public WizardCommand(RestoreWizardViewModel viewModel, Func<bool> canExecute, Func<Task> execute)
			{
				m_ViewModel = viewModel;
				m_CanExecute = canExecute;
				m_Execute = execute;

				m_ViewModel.PropertyChanged += ViewModel_PropertyChanged;
				foreach (var step in m_ViewModel.m_SubViewModels.OfType<INotifyPropertyChanged>())
				{
					step.PropertyChanged += ViewModel_PropertyChanged;
				}
			}

			private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				CanExecuteChanged?.Invoke(this, EventArgs.Empty);
			}

			public bool CanExecute(object parameter)
			{
				return !m_ViewModel.IsBusy && m_CanExecute();
			}

			public async void Execute(object parameter)
			{
				await m_Execute();
			}
		}

		private class WizardContextObject : IRestoreWizardContextObject
		{
			public BackupClient BackupClient { get; set; }

			public string DestinationPath { get; set; }

			public IEnumerable<IRestoreWizardQueueItem> RestoreQueue { get; set; }
		}
	}
}
