/*
 * Runs a two-step file deletion wizard (select files, then summary) and exposes Previous, Next and
 * Finish commands for the view. The parent holds one sub view model per step and routes each call
 * to the one that matches ActiveWizardStep. LoadViewModelDataAsync must run first, because it
 * creates the linked cancellation source and the context object that every later step load
 * receives, so the steps share data through that one object. Next commits the active step, then
 * advances and loads the following one, while Finish commits only the last step. Disposal cancels
 * outstanding loads and disposes any step view model that implements IDisposable.
 */
using log4net;
using Mellera.Api4.Wrapper.Services;
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.UI.ViewModels.DeleteWizard;
using Mellera.OnlineBackup.UI.ViewModels.DeleteWizard.Impl;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System;
using Mellera.OnlineBackup.CommonUI.Utils;

namespace Mellera.OnlineBackup.UI.ViewModels
{
    public class DeleteWizardViewModel : ViewModelBase, IDisposable
    {
        public enum WizardStep
        {
            SelectFiles,
            Summary
        }

        /// <summary>
        /// Setting this raises PropertyChanged, which all three commands forward as
        /// CanExecuteChanged, so the view re-queries which buttons are enabled after every step
        /// change.
        /// </summary>
        public WizardStep ActiveWizardStep
        {
            get
            {
                return m_ActiveWizardStep;
            }
            set
            {
                m_ActiveWizardStep = value;
                this.RaisePropertyChanged(() => ActiveWizardStep);

            }
        }

        /// <summary>
        /// Last entry of WizardStepList, which is Summary with the current enum.
        /// </summary>
        public WizardStep LastWizardStep
        {
            get
            {
                return WizardStepList.Last();
            }
        }

        public WizardStepSelectFilesViewModel SelectFilesViewModel { get; private set; }
        public WizardStepSummaryViewModel SummaryViewModel { get; private set; }

        public ICommand Previous { get; set; }
        public ICommand Next { get; set; }
        public ICommand Finish { get; set; }

        /// <summary>
        /// Enum.GetValues returns members sorted by underlying value, so the list is SelectFiles
        /// and Summary at indexes 0 and 1. The step code casts ActiveWizardStep to int and uses it
        /// as an index into this list, which holds only while the enum members keep the default
        /// values 0, 1, 2 and so on.
        /// </summary>
        public static readonly IList<WizardStep> WizardStepList = Enum.GetValues(typeof(WizardStep)).Cast<WizardStep>().ToList();

        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Holds the step view models in step order. FinishCommand checks every entry for valid
        /// form data, and Cleanup disposes each one that implements IDisposable.
        /// </summary>
        private readonly IList<IDeleteWizardStepViewModel> m_SubViewModels;
        private readonly IFilesService m_FilesService;
        private readonly ITransferHistoryDao m_TransferHistoryDao;
        /// <summary>
        /// Null until LoadViewModelDataAsync runs. NextImplementation reads its token, so advancing
        /// before a load ends in an exception that is reported through OnViewModelError.
        /// </summary>
        private CancellationTokenSource m_CancellationTokenSource;
        /// <summary>
        /// One context shared by all steps. It is replaced on each LoadViewModelDataAsync call, so
        /// a reload hands the steps a context whose FilesToDelete is null.
        /// </summary>
        private WizardContextObject m_ContextObject;
        private WizardStep m_ActiveWizardStep = WizardStep.SelectFiles;

        /// <summary>
        /// Parameterless constructor for designers only. At run time it throws, and it leaves the
        /// commands and step view models unset.
        /// </summary>
        public DeleteWizardViewModel()
        {
            if (!this.IsInDesignTime())
            {
                throw new ArgumentException("Design time ctor used out of design time.");
            }
            LoadDesignTimeData();

        }

        public DeleteWizardViewModel(WizardStepSelectFilesViewModel selectFilesViewModel,
          WizardStepSummaryViewModel summaryViewModel,
          IFilesService filesService,
          ITransferHistoryDao transferHistoryDao)
        {
            m_FilesService = filesService;
            m_TransferHistoryDao = transferHistoryDao;

            // The properties are assigned inside the initializer, so the list order matches
            // WizardStepList and the named properties refer to the same instances as the list.
            m_SubViewModels = new List<IDeleteWizardStepViewModel>
            {
        (SelectFilesViewModel = selectFilesViewModel),
        (SummaryViewModel = summaryViewModel)
      };

            // Commands are created last because NextCommand subscribes to PropertyChanged of
            // SelectFilesViewModel and SummaryViewModel, which must already be set.
            Previous = new PreviousCommand(this);
            Next = new NextCommand(this);
            Finish = new FinishCommand(this);
        }

        private void LoadDesignTimeData()
        {
        }

        /// <summary>
        /// Loads only the active step, normally SelectFiles. Later steps are loaded as Next reaches
        /// them.
        /// </summary>
        internal async Task LoadViewModelDataAsync(CancellationToken cancellationToken)
        {
            try
            {
                OnViewModelWorking(0);

                // Because the source is linked, either the caller's token or Cleanup's Cancel on
                // this source stops the loads, including those started later by Next.
                m_CancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                m_ContextObject = new WizardContextObject();

                await GetActiveViewModel().LoadViewModelDataAsync(m_ContextObject, m_CancellationTokenSource.Token);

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
        /// Commits the active step, then moves on. Example: on SelectFiles (index 0), nextStepIndex
        /// is 1, which is below the count of 2, so Summary becomes active and loads. On Summary,
        /// index 2 is not below 2, so the step only commits. If the commit throws, the active step
        /// does not change.
        /// </summary>
        private async Task NextImplementation()
        {
            try
            {
                OnViewModelWorking(0);

                await GetActiveViewModel().NextStepImplementationAsync();

                var maxSteps = WizardStepList.Count();
                var nextStepIndex = (int)ActiveWizardStep + 1;
                if (nextStepIndex < maxSteps)
                {
                    ActiveWizardStep = WizardStepList[nextStepIndex];

                    // The wizard's token, so cancelling the wizard reaches this load too.
                    await GetActiveViewModel().LoadViewModelDataAsync(m_ContextObject, m_CancellationTokenSource.Token);
                }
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
        /// Steps back without committing or reloading anything. Example: from Summary, index 0
        /// makes SelectFiles active and asks it ShouldBeShownAsync. If a step reports it should not
        /// be shown, the method recurses one step further back. From SelectFiles the index becomes
        /// -1 and it returns, leaving SelectFiles active.
        /// </summary>
        private async Task PreviousImplementation()
        {
            var previousStepIndex = (int)ActiveWizardStep - 1;

            if (previousStepIndex < 0)
            {
                // Nothing to do, illegal index.  
                return;
            }

            ActiveWizardStep = WizardStepList[previousStepIndex];

            var isVisible = await GetActiveViewModel().ShouldBeShownAsync();

            if (!isVisible)
            {
                await PreviousImplementation();
            }
        }

        /// <summary>
        /// Runs the commit of the active step and reports success through OnViewModelSaved.
        /// FinishCommand allows it only on the last step.
        /// </summary>
        private async Task FinishImplementation()
        {
            try
            {
                OnViewModelWorking(0);
                // On the last step only the summary step commits, because there is no further
                // step. A failed commit throws here, so OnViewModelSaved does not run.
                await GetActiveViewModel().NextStepImplementationAsync();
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

        /// <summary>
        /// Maps the active step to its view model. A WizardStep member without a case here throws
        /// NotImplementedException, so a new step needs a case, a property and an entry in
        /// m_SubViewModels.
        /// </summary>
        private IDeleteWizardStepViewModel GetActiveViewModel()
        {
            switch (ActiveWizardStep)
            {
                case WizardStep.SelectFiles:
                    return SelectFilesViewModel;
                case WizardStep.Summary:
                    return SummaryViewModel;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Runs Cleanup if Dispose was never called. Dispose suppresses this finalizer after doing
        /// its own cleanup.
        /// </summary>
        ~DeleteWizardViewModel()
        {
            Cleanup();
        }

        /// <summary>
        /// Cancels the shared token source before disposing it, so step loads still running see
        /// cancellation. The empty catch keeps any failure here from escaping Dispose or the
        /// finalizer.
        /// </summary>
        private void Cleanup()
        {
            try
            {
                m_CancellationTokenSource?.Cancel();
                m_CancellationTokenSource?.Dispose();

                foreach (var item in m_SubViewModels)
                {
                    if (item is IDisposable d)
                    {
                        d.Dispose();
                    }
                }
            }
            catch { }
        }

        private bool m_Disposed = false;

        private bool Disposed
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            get
            {
                return m_Disposed;
            }
        }

        /// <summary>
        /// Synchronized locks on the instance, so concurrent Dispose calls run one at a time. The
        /// m_Disposed flag makes Cleanup and SuppressFinalize run once, while base.Dispose runs on
        /// every call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public override void Dispose()
        {
            if (!m_Disposed)
            {
                Cleanup();
                m_Disposed = true;
                GC.SuppressFinalize(this);
            }
            base.Dispose();
        }

        private class PreviousCommand : ICommand
        {
            public event System.EventHandler CanExecuteChanged;

            private readonly DeleteWizardViewModel m_ViewModel;

            public PreviousCommand(DeleteWizardViewModel viewModel)
            {
                m_ViewModel = viewModel;
                m_ViewModel.PropertyChanged += (s, e) =>
                {
                    CanExecuteChanged?.Invoke(this, EventArgs.Empty);
                };
            }

            /// <summary>
            /// Disabled on the first step and while IsBusy is true.
            /// </summary>
            public bool CanExecute(object parameter)
            {
                if (m_ViewModel == null)
                {
                    return false;
                }
                if (DeleteWizardViewModel.WizardStepList[0].Equals(m_ViewModel.ActiveWizardStep))
                {
                    return false;
                }

                if (m_ViewModel.IsBusy)
                {
                    return false;
                }

                return true;
            }

            public async void Execute(object parameter)
            {
                await m_ViewModel.PreviousImplementation();
            }
        }

        private class NextCommand : ICommand
        {
            public event EventHandler CanExecuteChanged;

            private readonly DeleteWizardViewModel m_ViewModel;

            public NextCommand(DeleteWizardViewModel viewModel)
            {
                m_ViewModel = viewModel;
                // Also listens to both step view models, because form validity lives in the steps
                // and Next must be re-queried when it changes.
                m_ViewModel.PropertyChanged += ViewModel_PropertyChanged;
                m_ViewModel.SelectFilesViewModel.PropertyChanged += ViewModel_PropertyChanged;
                m_ViewModel.SummaryViewModel.PropertyChanged += ViewModel_PropertyChanged;
            }

            private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (CanExecuteChanged != null)
                {
                    CanExecuteChanged(this, EventArgs.Empty);
                }
            }

            /// <summary>
            /// Enabled only when the active step's form data is valid, the active step is not the
            /// last one and the view model is not busy. On the last step Finish takes over.
            /// </summary>
            public bool CanExecute(object parameter)
            {
                if (m_ViewModel == null)
                {
                    return false;
                }

                if (!m_ViewModel.GetActiveViewModel().IsFormDataValid())
                {
                    return false;
                }

                if (DeleteWizardViewModel.WizardStepList[DeleteWizardViewModel.WizardStepList.Count() - 1].Equals(m_ViewModel.ActiveWizardStep))
                {
                    return false;
                }

                if (m_ViewModel.IsBusy)
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Declared async void because ICommand.Execute returns void. NextImplementation
            /// catches its own exceptions and reports them through OnViewModelError.
            /// </summary>
            public async void Execute(object parameter)
            {
                await m_ViewModel.NextImplementation();
            }
        }

        private class FinishCommand : ICommand
        {
            public event System.EventHandler CanExecuteChanged;

            private readonly DeleteWizardViewModel m_ViewModel;

            public FinishCommand(DeleteWizardViewModel viewModel)
            {
                m_ViewModel = viewModel;
                m_ViewModel.PropertyChanged += (s, e) =>
                {
                    CanExecuteChanged?.Invoke(this, EventArgs.Empty);
                };
            }

            /// <summary>
            /// Unlike Next, this checks validity across every step in m_SubViewModels, not only the
            /// active one. Example: on Summary with SelectFiles invalid, Finish stays disabled.
            /// </summary>
            public bool CanExecute(object parameter)
            {
                if (m_ViewModel == null)
                {
                    return false;
                }

                if (!DeleteWizardViewModel.WizardStepList[DeleteWizardViewModel.WizardStepList.Count() - 1].Equals(m_ViewModel.ActiveWizardStep))
                {
                    return false;
                }

                var invalidStepFound = m_ViewModel.m_SubViewModels.Any(v => v.IsFormDataValid() == false);

                if (invalidStepFound)
                {
                    return false;
                }

                if (m_ViewModel.IsBusy)
                {
                    return false;
                }

                return true;
            }

            public async void Execute(object parameter)
            {
                await m_ViewModel.FinishImplementation();
            }
        }

        /// <summary>
        /// Passed to every step through LoadViewModelDataAsync. FilesToDelete starts null in each
        /// new instance.
        /// </summary>
        private class WizardContextObject : IDeleteWizardContextObject
        {
            public IEnumerable<IDeleteItem> FilesToDelete { get; set; }
        }
    }
}
