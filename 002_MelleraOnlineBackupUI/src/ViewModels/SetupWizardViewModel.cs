/*
 * Drives a four-step setup wizard (Restore, License, BackupSet, Summary). It keeps one step view
 * model per step and a shared context object that each step loads from and fills in. The Previous,
 * Next and Finish commands wrap async implementations. Next and Previous skip any step whose
 * ShouldBeShownAsync returns false by calling themselves again. ActiveWizardStep moves through
 * every step visited, while VisibleWizardStep is set to wherever that movement ends.
 * LoadViewModelDataAsync has to run first because it creates the context object that Next and
 * Finish read. Every load, next and finish operation links to one shared cancellation source,
 * which is cancelled on dispose or finalization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using System.Windows.Input;
using log4net;
using Mellera.Api4.Wrapper.Configuration;
using Mellera.Api4.Wrapper.Services;
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Extensions;
using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.CommonUI.Utils;
using Mellera.OnlineBackup.UI.ViewModels.SetupWizard;
using Mellera.OnlineBackup.UI.ViewModels.SetupWizard.Impl;

namespace Mellera.OnlineBackup.UI.ViewModels
{
    public class SetupWizardViewModel : ViewModelBase, IDisposable
    {
        #region Wizard Steps context object
        /// <summary>
        /// Mutable state handed to each step's LoadViewModelDataAsync. The wizard itself sets only
        /// Username and Policy. It reads StartRestoreClient, BackupSet, BackupSchedule and the
        /// automatic-delete settings, and may replace BackupSet while saving.
        /// </summary>
        private class WizardContextObject : ISetupWizardContextObject
        {
            public string Username { get; set; }
            public string Password { get; set; }
            public string LicenseName { get; set; }
            public IBackupSet BackupSet { get; set; }
            public Guid BackupLicenseId { get; set; }
            public IBackupSchedule BackupSchedule { get; set; }
            public bool IsAutomaticDeleteActive { get; set; }
            public int SelectedAutomaticDeleteSetting { get; set; }
            public IPolicy Policy { get; set; }
            public bool StartRestoreClient { get; set; }
        }

        #endregion

        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Copies another IBackupSet so that LicenseId can be given a new value on the copy. The
        /// path collections are shared by reference, not copied element by element.
        /// </summary>
        private class BackupSet : IBackupSet
        {
            public BackupSet(IBackupSet backupSet)
            {
                this.Id = backupSet.Id;
                this.Name = backupSet.Name;
                this.LicenseId = backupSet.LicenseId;
                this.LastStatus = backupSet.LastStatus;
                this.ExcludedPaths = backupSet.ExcludedPaths;
                this.IncludedPaths = backupSet.IncludedPaths;
                this.LastScan = backupSet.LastScan;
            }

            public int Id { get; private set; }
            public string Name { get; set; }
            public Guid LicenseId { get; set; }
            public LastStatus LastStatus { get; private set; }
            public IEnumerable<IBackupSetItem> ExcludedPaths { get; private set; }
            public IEnumerable<IBackupSetItem> IncludedPaths { get; private set; }
            public DateTime LastScan { get; private set; }
        }

        /// <summary>
        /// Navigation adds or subtracts 1 from these numeric values and uses the result as an index
        /// into WizardStepList. The values must therefore stay contiguous from 0 and in step order.
        /// </summary>
        public enum WizardStep
        {
            Restore = 0,
            License = 1,
            BackupSet = 2,
            Summary = 3
        }

        public WizardStepRestoreViewModel RestoreViewModel { get; private set; }
        public WizardStepLicenseViewModel LicenseViewModel { get; private set; }
        public WizardStepBackupSetViewModel BackupSetViewModel { get; private set; }
        public WizardStepSummaryViewModel SummaryViewModel { get; private set; }
        public ISetupWizardContextObject ContextObject { get; private set; }

        #region Commands
        public ICommand Previous { get; private set; }
        private class PreviousCommand : ICommand
        {
            private readonly SetupWizardViewModel m_ViewModel;

            public PreviousCommand(SetupWizardViewModel viewModel)
            {
                this.m_ViewModel = viewModel;
                // Re-raises CanExecuteChanged on any property change of the wizard view model
                // itself. Property changes in the step view models are not forwarded here.
                this.m_ViewModel.PropertyChanged +=
                    (s, e) =>
                    {
                        if (this.CanExecuteChanged != null)
                        {
                            this.CanExecuteChanged(this, EventArgs.Empty);
                        }
                    };
            }

            public bool CanExecute(object parameter)
            {
                try
                {
                    if (this.m_ViewModel is null)
                        return false;

                    // Finds the first step that would be shown, blocking on each step's async
                    // check in turn. If Restore is hidden, this is License, so Previous is
                    // disabled while License is active. If no step is shown, First throws and the
                    // catch returns false.
                    WizardStep firstAvailableWs = WizardStepList.First(ws => Task.Run(() => this.m_ViewModel.GetViewModel(ws).ShouldBeShownAsync()).Result);
                    if (firstAvailableWs.Equals(this.m_ViewModel.ActiveWizardStep))
                        return false;

                    if (this.m_ViewModel.IsBusy)
                        return false;

                    return true;
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    return false;
                }
            }

            public event EventHandler CanExecuteChanged;

            /// <summary>
            /// This is an async void handler, so exceptions from the awaited work are caught here
            /// and reported through OnViewModelError; otherwise they would escape to the
            /// synchronization context.
            /// </summary>
            public async void Execute(object parameter)
            {
                try
                {
                    await m_ViewModel.PreviousImplementationAsync();
                }
                catch (Exception ex)
                {
                    m_ViewModel.OnViewModelError(ex);
                }
            }
        }

        public ICommand Next { get; private set; }
        private class NextCommand : ICommand
        {
            private readonly SetupWizardViewModel m_ViewModel;

            /// <summary>
            /// Listens to all four steps, to the configurator nested in the backup-set step, and to
            /// the wizard itself, so a validity change anywhere re-evaluates Next. These view
            /// models must already exist, which is why the constructor assigns them before creating
            /// the commands.
            /// </summary>
            public NextCommand(SetupWizardViewModel viewModel)
            {
                this.m_ViewModel = viewModel;

                m_ViewModel.RestoreViewModel.PropertyChanged += ViewModel_PropertyChanged;
                m_ViewModel.LicenseViewModel.PropertyChanged += ViewModel_PropertyChanged;
                m_ViewModel.BackupSetViewModel.PropertyChanged += ViewModel_PropertyChanged;
                m_ViewModel.BackupSetViewModel.BackupSetConfiguratorViewModel.PropertyChanged += ViewModel_PropertyChanged;
                m_ViewModel.SummaryViewModel.PropertyChanged += ViewModel_PropertyChanged;
                m_ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            }

            private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (CanExecuteChanged != null)
                {
                    CanExecuteChanged(this, EventArgs.Empty);
                }
            }

            public bool CanExecute(object parameter)
            {
                if (this.m_ViewModel is null)
                    return false;

                // Only the active step's form has to be valid to move on, whereas Finish checks
                // every step.
                if (!m_ViewModel.GetActiveViewModel().IsFormDataValid())
                    return false;

                // Next is disabled on the last step (Summary), where Finish takes over.
                if (WizardStepList[WizardStepList.Count() - 1].Equals(this.m_ViewModel.ActiveWizardStep))
                    return false;

                if (this.m_ViewModel.IsBusy)
                    return false;

                return true;
            }

            public event EventHandler CanExecuteChanged;

            public async void Execute(object parameter)
            {
                // No catch is needed here because NextImplementationAsync catches and reports its
                // own exceptions.
                await this.m_ViewModel.NextImplementationAsync();
            }

        }

        public ICommand Finish { get; private set; }
        private class FinishCommand : ICommand
        {
            private readonly SetupWizardViewModel m_ViewModel;

            public FinishCommand(SetupWizardViewModel viewModel)
            {
                this.m_ViewModel = viewModel;
                // Re-raises CanExecuteChanged when the wizard's own properties change, for example
                // ActiveWizardStep.
                this.m_ViewModel.PropertyChanged +=
                    (s, e) =>
                    {
                        if (this.CanExecuteChanged != null)
                        {
                            this.CanExecuteChanged(this, EventArgs.Empty);
                        }
                    };
            }

            public bool CanExecute(object parameter)
            {
                if (this.m_ViewModel is null)
                    return false;

                if (!WizardStepList[WizardStepList.Count() - 1].Equals(this.m_ViewModel.ActiveWizardStep))
                    return false;

                // Every step's form must be valid, including any step that was skipped as hidden.
                if (this.m_ViewModel.m_SubViewModels.Any(v => !v.IsFormDataValid()))
                    return false;

                if (this.m_ViewModel.IsBusy)
                    return false;

                return true;
            }

            public event EventHandler CanExecuteChanged;

            public async void Execute(object parameter)
            {
                await this.m_ViewModel.FinishImplementation();
            }
        }
        #endregion

        /// <summary>
        /// Enum.GetValues returns the values sorted by their numeric value, so each list index
        /// equals the step's number. NextImplementationAsync and PreviousImplementationAsync rely
        /// on this.
        /// </summary>
        public static readonly IList<WizardStep> WizardStepList = Enum.GetValues(typeof(WizardStep)).Cast<WizardStep>().ToList();

        private readonly IApplicationHelper m_ApplicationHelper;
        private readonly IConfigurationHelper m_ConfigurationHelper;

        private readonly ITokenStore m_TokenStore;
        private readonly IIdentityService m_IdentityService;
        private readonly IBackupClientsService m_BackupClientService;
        private readonly IUsersService m_UsersService;
        private readonly IInternalClientService m_InternalClientService;
        private readonly IReadOnlyList<ISetupWizardStepViewModel> m_SubViewModels;
        private readonly ServiceOptions m_ServiceOptions;
        /// <summary>
        /// Linked into each load, next and finish operation so that Cleanup can cancel whichever
        /// one is running.
        /// </summary>
        private readonly CancellationTokenSource m_CancellationTokenSource;

        private WizardStep m_ActiveWizardStep;
        public WizardStep ActiveWizardStep
        {
            get
            {
                return m_ActiveWizardStep;
            }

            // Raises a change on every set, even when the value is unchanged. During skipping it
            // passes through hidden steps.
            set
            {
                m_ActiveWizardStep = value;
                RaisePropertyChanged(() => ActiveWizardStep);
            }
        }

        private WizardStep m_VisibleWizardStep;
        public WizardStep VisibleWizardStep
        {
            get
            {
                return this.m_VisibleWizardStep;
            }

            set
            {
                // Raises a change only when the value actually differs. Because it is assigned
                // only after skipping ends, repeated assignments of the same final step during
                // recursion produce one notification.
                if (this.m_VisibleWizardStep != value)
                {
                    this.m_VisibleWizardStep = value;
                    this.RaisePropertyChanged(() => this.VisibleWizardStep);
                }
            }
        }

        public WizardStep LastWizardStep
        {
            get
            {
                return WizardStepList.Last();
            }
        }

        #region ctors

        /// <summary>
        /// Constructor for design time DO NOT USE
        /// </summary>
        public SetupWizardViewModel()
        {
            if (!ExtensionsForDesignTime.IsInDesignTime(this))
            {
                throw new ArgumentException("Design time ctor used out of design time.");
            }

            LoadDesignTimeData();
        }

        public SetupWizardViewModel(
            WizardStepRestoreViewModel restoreViewModel,
            WizardStepLicenseViewModel licenseViewModel,
            WizardStepBackupSetViewModel backupSetViewModel,
            WizardStepSummaryViewModel summaryViewModel,
            IIdentityService identityService,
            IInternalClientService internalClientService,
            ITokenStore tokenStore,
            ServiceOptions serviceOptions,
            IBackupClientsService backupClientService,
            IUsersService usersService,
            IApplicationHelper applicationHelper,
            IConfigurationHelper configurationHelper)
        {
            // Each step property is assigned while building the list that Finish validation and
            // Cleanup walk over. This must happen before the commands are created below.
            m_SubViewModels = new List<ISetupWizardStepViewModel>
            {
                (this.RestoreViewModel = restoreViewModel),
                (this.LicenseViewModel = licenseViewModel),
                (this.BackupSetViewModel = backupSetViewModel),
                (this.SummaryViewModel = summaryViewModel)
            };

            m_IdentityService = identityService;
            m_BackupClientService = backupClientService;
            m_UsersService = usersService;
            m_InternalClientService = internalClientService;
            m_ServiceOptions = serviceOptions;

            m_ApplicationHelper = applicationHelper;
            m_ConfigurationHelper = configurationHelper;

            m_TokenStore = tokenStore;
            m_CancellationTokenSource = new CancellationTokenSource();
            this.Previous = new PreviousCommand(this);
            this.Next = new NextCommand(this);
            this.Finish = new FinishCommand(this);
        }

        internal async Task LoadViewModelDataAsync(CancellationToken cancellationToken)
        {
            try
            {
                // Busy signalling brackets the work, and the finally block ends it even on error.
                // The nested NextImplementationAsync call below brackets its own work inside this
                // one.
                OnViewModelWorking(default);
                // The linked token is cancelled when either the caller's token or the wizard's own
                // source is cancelled.
                using (var tokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, m_CancellationTokenSource.Token))
                {
                    CancellationToken innerCancellationToken = tokenSource.Token;

                    // A fresh context object is created on each load, replacing anything gathered
                    // earlier.
                    this.ContextObject = new WizardContextObject();
                    var user = await m_UsersService.GetMeAsync(innerCancellationToken);


                    this.ContextObject.Policy = (await this.m_BackupClientService.GetPolicyAsync()).ToPolicy();

                    // Prefers the friendly username and falls back to Username when it is null or
                    // empty.
                    this.ContextObject.Username = !string.IsNullOrEmpty(user.FriendlyUsername)
                    ? user.FriendlyUsername
                    : user.Username;

                    // The active step is Restore here unless ActiveWizardStep was changed earlier,
                    // since the field defaults to value 0.
                    await this.GetActiveViewModel().LoadViewModelDataAsync(this.ContextObject, innerCancellationToken);

                    // If the first step is hidden, the wizard advances immediately, which also
                    // runs that step's NextStepImplementationAsync.
                    if (!await this.GetActiveViewModel().ShouldBeShownAsync(innerCancellationToken))
                    {
                        await NextImplementationAsync(innerCancellationToken);
                    }
                }
            }
            catch (Exception e)
            {
                OnViewModelError(e);
            }
            finally
            {
                OnViewModelWorkCompleted();
            }
        }
        #endregion

        /// <summary>
        /// Lets the active step commit its data to the context, then advances one step, loads the
        /// new step, and skips it again if hidden. For example, from License (1), newStep is 2 &lt;
        /// 4, so BackupSet becomes active. From Summary (3), newStep is 4, so nothing changes.
        /// </summary>
        private async Task NextImplementationAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                OnViewModelWorking(default);

                using (var tokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, m_CancellationTokenSource.Token))
                {
                    CancellationToken innerCancellationToken = tokenSource.Token;

                    await this.GetActiveViewModel().NextStepImplementationAsync(innerCancellationToken);
                    // If a step has set StartRestoreClient, the wizard stops without advancing or
                    // changing VisibleWizardStep.
                    if (ContextObject.StartRestoreClient == true)
                    {
                        return;
                    }

                    // Counts the enum values, which is the same count as WizardStepList (4).
                    var wizardCount = (from WizardStep n in Enum.GetValues(typeof(WizardStep))
                                       select n).Count();
                    var newStep = (int)m_ActiveWizardStep + 1;

                    if (wizardCount > newStep)
                    {

                        this.ActiveWizardStep = WizardStepList[newStep];
                        await this.GetActiveViewModel().LoadViewModelDataAsync(this.ContextObject, innerCancellationToken);

                        if (!await this.GetActiveViewModel().ShouldBeShownAsync(innerCancellationToken))
                        {
                            // Skips a hidden step by advancing again. The recursion moves one step
                            // per call and ends once the step after Summary would be past the end
                            // of the list. When the calls unwind, each outer call sets
                            // VisibleWizardStep to the step where the recursion stopped.
                            await NextImplementationAsync(innerCancellationToken);
                        }

                        this.VisibleWizardStep = this.ActiveWizardStep;
                    }
                }
            }
            catch (Exception e)
            {
                OnViewModelError(e);
            }
            finally
            {
                OnViewModelWorkCompleted();
            }
        }

        /// <summary>
        /// Moves back one step with no busy signalling, no cancellation and no reload of the
        /// earlier step; exceptions reach PreviousCommand.Execute. For example, from BackupSet (2)
        /// with License hidden, it goes to 1, recurses to Restore (0), and both calls set
        /// VisibleWizardStep to Restore. If Restore were hidden too, newStep would be -1 and
        /// Restore would stay active.
        /// </summary>
        private async Task PreviousImplementationAsync()
        {
            var newStep = (int)m_ActiveWizardStep - 1;
            if (newStep >= 0)
            {
                this.ActiveWizardStep = WizardStepList[newStep];

                if (!await this.GetActiveViewModel().ShouldBeShownAsync())
                {
                    await this.PreviousImplementationAsync();
                }

                this.VisibleWizardStep = this.ActiveWizardStep;
            }
        }

        /// <summary>
        /// Commits the active (Summary) step, then saves the whole context. OnViewModelSaved is
        /// raised only if both complete without an exception.
        /// </summary>
        private async Task FinishImplementation(CancellationToken cancellationToken = default)
        {
            try
            {
                OnViewModelWorking(default);

                using (var tokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, m_CancellationTokenSource.Token))
                {
                    CancellationToken innerCancellationToken = tokenSource.Token;
                    await this.GetActiveViewModel().NextStepImplementationAsync(innerCancellationToken);

                    await this.SaveContextObjectAsync(ContextObject, innerCancellationToken);

                    OnViewModelSaved();
                }
            }
            catch (Exception e)
            {
                OnViewModelError(e);
            }
            finally
            {
                OnViewModelWorkCompleted();
            }
        }

        private ISetupWizardStepViewModel GetActiveViewModel()
        {
            return this.GetViewModel(this.ActiveWizardStep);
        }

        /// <summary>
        /// Any value outside the four steps throws NotImplementedException.
        /// </summary>
        private ISetupWizardStepViewModel GetViewModel(WizardStep wizardStep)
        {
            switch (wizardStep)
            {
                case WizardStep.Restore:
                    return this.RestoreViewModel;
                case WizardStep.License:
                    return this.LicenseViewModel;
                case WizardStep.BackupSet:
                    return this.BackupSetViewModel;
                case WizardStep.Summary:
                    return this.SummaryViewModel;
                default:
                    throw new NotImplementedException();
            }
        }

        private async Task SaveContextObjectAsync(ISetupWizardContextObject wizardContextObject, CancellationToken cancellationToken)
        {
            // A backup set with no license id gets a new Guid, registered with the service under
            // the set's name. The copy then replaces the context's set, so the saved set carries
            // that id. This registration happens before and outside the transaction below.
            if (wizardContextObject.BackupSet.LicenseId == Guid.Empty)
            {
                BackupSet bs = new BackupSet(wizardContextObject.BackupSet)
                {
                    LicenseId = Guid.NewGuid()
                };

                await m_BackupClientService.RegisterClientAsync(bs.LicenseId, bs.Name);
                wizardContextObject.BackupSet = bs;
            }

            // TransactionScopeAsyncFlowOption.Enabled lets the ambient transaction follow the
            // awaits across threads. If any of the four calls throws, Complete is skipped, and
            // disposing the scope rolls back work enlisted in it.
            using (TransactionScope tx = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                await this.m_ApplicationHelper.SetBackupScheduleAsync(wizardContextObject.BackupSchedule, cancellationToken);
                await this.m_ApplicationHelper.SetIsAutomaticDeleteActiveAsync(wizardContextObject.IsAutomaticDeleteActive, cancellationToken);
                await this.m_ApplicationHelper.SetSelectedAutomaticDeleteSettingAsync(wizardContextObject.SelectedAutomaticDeleteSetting, cancellationToken);
                await this.m_ApplicationHelper.SetBackupSetAsync(wizardContextObject.BackupSet, cancellationToken);

                tx.Complete();
            }

            // Logs run only after the transaction has completed, with fields separated by carriage
            // returns.
            logger.InfoFormat("Saving backup set to database.\rBackup set nodes: {0}",
                wizardContextObject.BackupSet.GetBackupSetNodesAsReadableString());

            var schedule = wizardContextObject.BackupSchedule;
            // The "t" format is the current culture's short time pattern.
            logger.Info($"Saving schedule to database.\rInterval: {schedule.Interval}\rMonthday: {schedule.MounthDay}\rWeekday: {schedule.WeekDay}\rTime: {schedule.Time.ToString("t")}");
        }

        internal void RemoveToken()
        {
            try
            {
                // Task.Run with Wait blocks the caller until deletion finishes. A failure arrives
                // wrapped in an AggregateException, which is logged rather than rethrown.
                Task.Run(() => m_TokenStore.DeleteAsync()).Wait();
            }
            catch (Exception e)
            {
                logger.Error("Failed to remove token from database.", e);
            }
        }

        private void LoadDesignTimeData()
        {
            // Only the license step is created at design time; the other step properties stay
            // null.
            if (ExtensionsForDesignTime.IsInDesignTime(this))
            {
                this.LicenseViewModel = new WizardStepLicenseViewModel();
            }
        }

        ~SetupWizardViewModel()
        {
            // Runs Cleanup as a fallback when Dispose was never called, because Dispose suppresses
            // finalization.
            this.Cleanup();
        }

        /// <summary>
        /// Cancels the shared source first so that any linked operation stops, then disposes it and
        /// every step view model that implements IDisposable. All exceptions are swallowed,
        /// including the one thrown on a design-time instance, where the step list is null.
        /// </summary>
        private void Cleanup()
        {
            try
            {
                if (m_CancellationTokenSource != null)
                {
                    m_CancellationTokenSource.Cancel();
                    m_CancellationTokenSource.Dispose();
                }

                foreach (ISetupWizardStepViewModel viewModel in m_SubViewModels)
                {
                    if (viewModel is IDisposable disposableViewModel && disposableViewModel != null)
                    {
                        disposableViewModel.Dispose();
                    }
                }
            }
            catch
            {
            }
        }

        private bool m_Disposed;
        private bool Disposed
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return this.m_Disposed;
            }
        }

        /// <summary>
        /// Synchronized locks on the instance, so concurrent calls run one at a time. m_Disposed
        /// limits Cleanup to the first call, but base.Dispose runs on every call.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Dispose()
        {
            if (!m_Disposed)
            {
                this.Cleanup();

                // Clean our managed resources.
                // We're definitely going to dispose now, so suppress the finalizer.
                this.m_Disposed = true;
                GC.SuppressFinalize(this);
            }

            base.Dispose();
        }
    }
}
