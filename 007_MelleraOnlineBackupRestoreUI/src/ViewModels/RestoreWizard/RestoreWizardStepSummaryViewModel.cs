/*
 * Wizard step that summarises what will be restored. On load it reads the restore queue that the
 * files step left on the shared context object, and derives the destination, backup name, item
 * count, total size and whether any path was altered. Each property raises PropertyChanged only
 * when its value actually changes. NextStepImplementationAsync does no work, and IsFormDataValid
 * and ShouldBeShown always return true.
 */
using log4net;
using Mellera.Api4.Wrapper.Entities;
using Mellera.Api4.Wrapper.Services;
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.RestoreUI.Entities;
using Mellera.OnlineBackup.RestoreUI.Exceptions;
using Mellera.OnlineBackup.RestoreUI.Extensions;
using Mellera.OnlineBackup.RestoreUI.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Mellera.OnlineBackup.RestoreUI.ViewModels.RestoreWizard
{
    public class RestoreWizardStepSummaryViewModel : ViewModelBase, IWizardStepViewModel, IDisposable
    {
        /// <summary>
        /// The count and total stay null until LoadViewModelDataAsync runs.
        /// </summary>
        private int? m_NumberOfRestoreItems;

        private long? m_TotalRestoreData;

        private string m_DestinationPath;

        private string m_BackupName;

        private IRestoreWizardContextObject m_WizardContextObject;

        private bool m_TooLongPathItemsExist;

        public int? NumberOfRestoreItems
        {
            get
            {
                return this.m_NumberOfRestoreItems;
            }
            set
            {
                // The comparison is on int?, so going from null to 0 counts as a change and raises
                // the event.
                if (this.m_NumberOfRestoreItems != value)
                {
                    this.m_NumberOfRestoreItems = value;
                    this.RaisePropertyChanged<int?>(() => this.NumberOfRestoreItems);
                }
            }
        }

        public long? TotalRestoreData
        {
            get
            {
                return this.m_TotalRestoreData;
            }
            set
            {
                if (this.m_TotalRestoreData != value)
                {
                    this.m_TotalRestoreData = value;
                    this.RaisePropertyChanged<long?>(() => this.TotalRestoreData);
                }
            }
        }

        public bool TooLongPathItemsExist
        {
            get
            {
                return this.m_TooLongPathItemsExist;
            }
            set
            {
                if (this.m_TooLongPathItemsExist != value)
                {
                    this.m_TooLongPathItemsExist = value;
                    this.RaisePropertyChanged<bool>(() => this.TooLongPathItemsExist);
                }
            }
        }

        public string DestinationPath
        {
            get
            {
                return this.m_DestinationPath;
            }
            set
            {
                if (this.m_DestinationPath != value)
                {
                    this.m_DestinationPath = value;
                    this.RaisePropertyChanged<string>(() => this.DestinationPath);
                }
            }
        }

        public string BackupName
        {
            get
            {
                return this.m_BackupName;
            }
            set
            {
                if (this.m_BackupName != value)
                {
                    this.m_BackupName = value;
                    this.RaisePropertyChanged<string>(() => this.BackupName);
                }
            }
        }

        /// <summary>
        /// Takes no services, since everything shown comes from the context object passed to the
        /// load.
        /// </summary>
        public RestoreWizardStepSummaryViewModel()
        {
            LoadDesignTimeData();
        }

        public bool IsFormDataValid()
        {
            return true;
        }

        public async Task LoadViewModelDataAsync(IRestoreWizardContextObject contextObject, CancellationToken cancellationToken)
        {
            try
            {
                base.OnViewModelWorking(0);
                m_WizardContextObject = contextObject;
                DestinationPath = contextObject.DestinationPath;
                BackupName = contextObject.BackupClient.Name;
                // Sums Size over the queue. For example, items of 100 and 250 bytes give 350, and
                // a total past long.MaxValue throws OverflowException. The queue is enumerated
                // again by the Count and Any calls below.
                TotalRestoreData = contextObject.RestoreQueue.ToList().Sum(r => r.Size);
                // An empty queue gives 0 items and a total of 0 rather than null.
                NumberOfRestoreItems = contextObject.RestoreQueue.Count();
                // The flag is set when at least one item's LocalPath differs from its
                // IntendedLocalPath; an empty queue leaves it false.
                TooLongPathItemsExist = contextObject.RestoreQueue.Any(r => r.IntendedLocalPath != r.LocalPath);
                await Task.FromResult<bool>(true);
            }
            finally
            {
                // Completion is reported even when missing context data makes one of the reads
                // above throw.
                OnViewModelWorkCompleted();
            }
        }

        public async Task NextStepImplementationAsync(CancellationToken cancellationToken)
        {
            // Nothing to prepare here; the step completes at once.
            await System.Threading.Tasks.Task.FromResult<bool>(true);
        }

        public bool ShouldBeShown()
        {
            return true;
        }

        private void LoadDesignTimeData()
        {
        }
    }
}
