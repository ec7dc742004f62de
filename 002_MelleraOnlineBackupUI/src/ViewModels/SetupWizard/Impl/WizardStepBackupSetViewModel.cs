/*
 * Implements a setup-wizard step that builds a backup set from the client policy's default nodes
 * and hands it to a configurator view model for editing. When the user moves on, the edited set is
 * written back into the shared wizard context. LoadViewModelDataAsync must run before
 * NextStepImplementationAsync, because it stores the context object that the later call and the
 * synchronous BuildBackupSet read. Loading reports progress through OnViewModelWorking,
 * OnViewModelError, OnViewModelWorkCompleted and the ViewModelLoaded event. Cancellation combines
 * the caller's token with a token owned by this instance, which disposal cancels.
 */
using log4net;
using Mellera.Api4.Wrapper.Services;
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Extensions;
using Mellera.OnlineBackup.CommonUI.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Mellera.OnlineBackup.UI.ViewModels.SetupWizard.Impl
{
    public class WizardStepBackupSetViewModel : ViewModelBase, ISetupWizardStepViewModel, IDisposable
    {
        private readonly IBackupClientsService m_BackupClientsService;
        /// <summary>
        /// Owned by this instance; cancelling it in Cleanup stops any load still running, through
        /// the linked token.
        /// </summary>
        private readonly CancellationTokenSource m_CancellationTokenSource;
        private ISetupWizardContextObject m_WizardContextObject;
        private bool m_Disposed;
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public event ViewModelLoadedEventHandler ViewModelLoaded;
        public BackupSetConfiguratorViewModel BackupSetConfiguratorViewModel { get; private set; }

        #region Constructors
        /// <summary>
        /// This constructor leaves the service and the token source null, which is why Cleanup uses
        /// null-conditional calls.
        /// </summary>
        public WizardStepBackupSetViewModel()
        {
            if (!this.IsInDesignTime()) throw new ArgumentException("Design time ctor used out of design time.");
            LoadDesignTimeData();
        }
        public WizardStepBackupSetViewModel(BackupSetConfiguratorViewModel backupSetConfiguratorViewModel, IBackupClientsService backupClientsService)
        {
            BackupSetConfiguratorViewModel = backupSetConfiguratorViewModel;
            m_BackupClientsService = backupClientsService;
            m_CancellationTokenSource = new CancellationTokenSource();
        }
        #endregion

        #region Public interface implementation
        public async Task LoadViewModelDataAsync(ISetupWizardContextObject contextObject, CancellationToken cancellationToken)
        {
            try
            {
                OnViewModelWorking();
                // The linked token is cancelled when either the caller's token or the instance's
                // own token is cancelled. Disposing the linked source at the end of the block
                // releases that link.
                using (var tokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, m_CancellationTokenSource.Token))
                {
                    var innerCancellationToken = tokenSource.Token;
                    // Must be stored before BuildBackupSet runs, because the synchronous overload
                    // reads LicenseName and BackupLicenseId from it.
                    m_WizardContextObject = contextObject;
                    m_WizardContextObject.BackupSet = await BuildBackupSet(innerCancellationToken);
                    await BackupSetConfiguratorViewModel.LoadViewModelData(m_WizardContextObject.BackupSet, innerCancellationToken);
                    // The summary comes from the configurator's GetBackupSet after loading, so it
                    // shows what the configurator holds rather than the seed set.
                    BackupSetConfiguratorViewModel.BackupSetSummaryViewModel.UpdateSummary(BackupSetConfiguratorViewModel.GetBackupSet(), innerCancellationToken);
                    OnViewModelLoaded();
                }
            }
            catch (Exception e)
            {
                // Any exception, including cancellation, is reported here instead of rethrown, so
                // ViewModelLoaded is not raised; the finally block still signals completion.
                OnViewModelError(e);
            }
            finally
            {
                OnViewModelWorkCompleted();
            }
        }

        public bool IsFormDataValid()
        {
            // Valid only when at least one item is Included; an empty list, or a list of only
            // Excluded items, fails.
            return BackupSetConfiguratorViewModel.BackupSetItemList.Any(b => b.Type == BackupSetItemType.Included);
        }

        public Task NextStepImplementationAsync(CancellationToken cancellationToken)
        {
            // Replaces the seed set with the configurator's current set; relies on
            // LoadViewModelDataAsync having stored the context object.
            m_WizardContextObject.BackupSet = BackupSetConfiguratorViewModel.GetBackupSet();
            return Task.FromResult(true);
        }

        public Task<bool> ShouldBeShownAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(true);
        }
        #endregion

        #region Classes
        /// <summary>
        /// Id, LastStatus and LastScan are getter-only and fixed at 0, Unknown and
        /// DateTime.MinValue, so only the name, license and path lists vary.
        /// </summary>
        private class BackupSet : IBackupSet
        {
            public BackupSet()
            {
                Id = 0;
                IncludedPaths = new List<IBackupSetItem>();
                ExcludedPaths = new List<IBackupSetItem>();
                LastStatus = LastStatus.Unknown;
                LastScan = DateTime.MinValue;
            }
            public int Id { get; }
            public string Name { get; set; }
            public Guid LicenseId { get; set; }
            public IEnumerable<IBackupSetItem> ExcludedPaths { get; set; }
            public IEnumerable<IBackupSetItem> IncludedPaths { get; set; }
            public LastStatus LastStatus { get; }
            public DateTime LastScan { get; }
        }

        public delegate void ViewModelLoadedEventHandler(object sender, EventArgs e);
        #endregion

        #region Private methods
        /// <summary>
        /// Splits items by Type with deferred Where queries, so both lists are re-evaluated on each
        /// enumeration, and items of any other type land in neither list. For example, items typed
        /// Included, Excluded, Included give two included paths and one excluded path.
        /// </summary>
        private IBackupSet BuildBackupSet(IEnumerable<IBackupSetItem> backupSetItems)
        {
            return new BackupSet
            {
                Name = m_WizardContextObject.LicenseName,
                LicenseId = m_WizardContextObject.BackupLicenseId,
                IncludedPaths = backupSetItems.Where(b => b.Type == BackupSetItemType.Included),
                ExcludedPaths = backupSetItems.Where(b => b.Type == BackupSetItemType.Excluded)
            };
        }

        private async Task<IBackupSet> BuildBackupSet(CancellationToken cancellationToken)
        {
            // The service result is converted with ToPolicy, and its DefaultBackupSetNodes seed
            // the new set.
            var policy = (await m_BackupClientsService.GetPolicyAsync(cancellationToken)).ToPolicy();
            return BuildBackupSet(policy.DefaultBackupSetNodes);
        }

        protected virtual void OnViewModelLoaded()
        {
            ViewModelLoaded?.Invoke(this, EventArgs.Empty);
        }
        private void LoadDesignTimeData()
        {
        }
        #endregion

        ~WizardStepBackupSetViewModel()
        {
            // Runs only when Dispose has not already suppressed finalization.
            Cleanup();
        }

        #region IDisposable Support
        private void Cleanup()
        {
            // Errors are swallowed so that neither the finalizer nor Dispose throws during
            // cleanup.
            try
            {
                this.BackupSetConfiguratorViewModel?.Dispose();
                m_CancellationTokenSource?.Cancel();
                m_CancellationTokenSource?.Dispose();
            }
            catch
            {
                // ignored
            }
        }

        private bool Disposed
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return m_Disposed; }
        }

        /// <summary>
        /// Synchronized locks on the instance, so concurrent calls run Cleanup at most once.
        /// base.Dispose still runs on every call, even after the first.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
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
        #endregion
    }
}
