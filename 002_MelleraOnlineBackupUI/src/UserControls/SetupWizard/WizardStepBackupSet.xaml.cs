using System;
using System.Windows;
using System.Windows.Controls;
using Mellera.OnlineBackup.UI.ViewModels.SetupWizard.Impl;

namespace Mellera.OnlineBackup.UI.UserControls.SetupWizard
{
    /// <summary>
    /// Interaction logic for WizardStepBackupSet.xaml
    /// </summary>
    public partial class WizardStepBackupSet : UserControl, IDisposable
    {
        /// <summary>
        /// Gets the Viewmodel of this Usercontrol, taken from its DataContext.
        /// </summary>
        private WizardStepBackupSetViewModel ViewModel
        {
            // The cast throws InvalidCastException if the DataContext holds another type, and
            // yields null if no DataContext is set.
            get { return (WizardStepBackupSetViewModel)this.DataContext; }
        }

        /// <summary>
        /// Initializes a new instance of this Usercontrol.
        /// </summary>
        public WizardStepBackupSet()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Inserts the folder view in the backup set configurator.
        /// </summary>
        public void InsertFolderView()
        {
            this.backupSetConfigurator.InsertFolderView();
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~WizardStepBackupSet()
        {
            // Runs on the finalizer thread only when Dispose was never called, so Cleanup must not
            // assume the UI thread.
            Cleanup();
        }

        /// <summary>
        /// Disposes the backup set configurator.
        /// </summary>
        private void Cleanup()
        {
            try
            {
                // The null-conditional call covers a finalizer running after InitializeComponent
                // failed, when the named field was never assigned.
                this.backupSetConfigurator?.Dispose();
            }
            catch { }
        }

        #region Implementation of IDisposable

        /// <summary>
        /// Gets a value indicating if this object has been disposed.
        /// </summary>
        private bool Disposed
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            get { return m_Disposed; }
        }

        /// <summary>
        /// Dispose this object
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void Dispose()
        {
            // Synchronized makes this check and the flag update atomic, so a second call does
            // nothing.
            if (!m_Disposed)
            {
                Cleanup();
                m_Disposed = true;
                // After explicit disposal the finalizer would only repeat Cleanup, so it is
                // suppressed.
                GC.SuppressFinalize(this);
            }
        }

        private bool m_Disposed;

        #endregion //Implementation of IDisposable
    }
}
