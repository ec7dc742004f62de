/*
 * Wizard step that chooses the folder the restore is written to. Loading proposes a default: a
 * timestamped folder name inside the user's Downloads directory, built from a phrase template. The
 * user may edit DestinationPath, and IsFormDataValid only requires it to be non-empty.
 * NextStepImplementationAsync copies the path into the wizard context stored during loading, so
 * loading must come first.
 */
using OnlineBackup.V3.Common.Utils.Container;
using Mellera.OnlineBackup.BaseResources;
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.CommonUI.Utils;
using Mellera.OnlineBackup.RestoreUI.Entities;
using Mellera.OnlineBackup.RestoreUI.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mellera.OnlineBackup.RestoreUI.ViewModels.RestoreWizard
{
    public class RestoreWizardStepDestinationViewModel : ViewModelBase, IWizardStepViewModel
    {
        #region Private Members 
        private string m_DestinationPath;
        private IRestoreWizardContextObject m_ContextObject;

        
        #endregion
        #region Properties

        public string DestinationPath
        {
            get
            {
                return m_DestinationPath;
            }
            set
            {
                if (m_DestinationPath != value)
                {
                    m_DestinationPath = value;
                    RaisePropertyChanged(() => DestinationPath);
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Used at run time as well, with no design-time check.
        /// </summary>
        public RestoreWizardStepDestinationViewModel()
        {
            LoadDesignTimeData();
        }

        #endregion

        #region Public methods
        
        public async Task LoadViewModelDataAsync(IRestoreWizardContextObject contextObject, CancellationToken cancellationToken)
        {
            try
            {
                OnViewModelWorking();
                m_ContextObject = contextObject;
                // Each load replaces DestinationPath, so any path the user typed earlier is lost.
                // The %userprofile% token is written literally and expanded on the next line.
                string downloads = "%userprofile%\\Downloads\\" + GetRestoreFolderName();
                // Replaces %userprofile% with the current profile directory. Any variable that is
                // not defined is left unchanged.
                downloads = Environment.ExpandEnvironmentVariables(downloads);
                DestinationPath = downloads;
                await Task.FromResult(true);
            }
            finally
            {
                OnViewModelWorkCompleted();
            }
        }

        public bool IsFormDataValid()
        {
            // Does not check that the folder exists or can be written.
            if (string.IsNullOrEmpty(DestinationPath)) { return false; }

            return true;
        }

        public async Task NextStepImplementationAsync(CancellationToken cancellationToken)
        {
            try
            {
                OnViewModelWorking();

                // The context is the one stored by LoadViewModelDataAsync.
                m_ContextObject.DestinationPath = DestinationPath;

                // We need async here, anyway.
                await Task.FromResult(true);
            }
            finally
            {
                OnViewModelWorkCompleted();
            }
        }
        public bool ShouldBeShown()
        {
            return true;
        }


        #endregion
        #region Private Methods
        private void LoadDesignTimeData()
        {
        }
        public string GetRestoreFolderName()
        {
            // Replaces %date% with a local timestamp of fourteen digits, year through seconds. Two
            // loads within the same second give the same folder name.
            return PhraseHelper.RestoreDestinationFolderName.Replace("%date%", DateTime.Now.ToString("yyyyMMddHHmmss"));
        }
        #endregion
    }
}
