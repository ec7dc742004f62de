using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Mellera.OnlineBackup.BaseResources;
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.CommonUI.Utils;
using Mellera.OnlineBackup.UI.ViewModels.Settings;

namespace Mellera.OnlineBackup.UI.UserControls.Settings
{
    /// <summary>
    /// Interaction logic for BackupSet.xaml
    /// </summary>
    public partial class BackupSet : UserControl
    {
        /// <summary>
        /// Gets the ViewModel of this Usercontrol, taken from its DataContext.
        /// </summary>
        public BackupSetViewModel ViewModel { get { return (BackupSetViewModel)this.DataContext; } }
        public Window Owner { get; set; }

        /// <summary>
        /// Initializes a new instance of this Usercontrol.
        /// </summary>
        public BackupSet()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Triggered when the DataContext changes. Attaches the view model events when not in design time.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Skipped in the designer, where the DataContext is not a real view model.
            if (!ExtensionsForDesignTime.IsInDesignTime(this))
            {
                // Each DataContext change detaches from the old view model and subscribes to the
                // new one.
                if (e.OldValue is BackupSetViewModel oldViewModel)
                {
                    oldViewModel.ViewModelEditAsync -= ViewModel_ViewModelEditAsync;
                    oldViewModel.ViewModelError -= ViewModel_ViewModelError;
                }
                this.AttachEvents();
            }
        }

        /// <summary>
        /// Triggered when the view model asks for an edit. Shows the edit dialog and reloads the edited backup set.
        /// </summary>
        private async Task ViewModel_ViewModelEditAsync(object sender, ViewModelEditEventArgs e)
        {
            // The dialog returns null when nothing was saved, and the reload only runs for a
            // non-null result.
            var backupSet = await ViewModel.WindowManager.ShowEditBackupSetDialogAsync(this.Owner, ViewModel.CurrentBackupSet);
            if (backupSet != null)
            {
                await this.ViewModel.ReloadBackupSet(backupSet);
            }
        }


        /// <summary>
        /// Event is triggered when an error has occured, shows a general error message to the user.
        /// </summary>
        private void ViewModel_ViewModelError(object sender, ViewModelErrorEventArgs e)
        {
            // Shown without an owner window, so it is not tied to the settings window.
            MessageBox.Show(PhraseHelper.ErrorMsg_General_GeneralError_Message, PhraseHelper.ErrorMsg_Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        #region attachments and deatatchments

        /// <summary>
        /// Both handlers must be detached with the same pair in DetachEvents to keep the
        /// subscriptions balanced.
        /// </summary>
        private void AttachEvents()
        {
            this.ViewModel.ViewModelEditAsync += ViewModel_ViewModelEditAsync;
            this.ViewModel.ViewModelError += ViewModel_ViewModelError;
        }

        private void DetachEvents()
        {
            this.ViewModel.ViewModelEditAsync -= ViewModel_ViewModelEditAsync;
            this.ViewModel.ViewModelError -= ViewModel_ViewModelError;
        }

        #endregion

        /// <summary>
        /// Triggered when delete backupset item hyperlink is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            // The hyperlink sits in each DataGrid row, but the view model decides which item is
            // deleted.
            if (MessageBox.Show(PhraseHelper.UC_BackupSet_DeleteBackupSetNodeDialog_Message, PhraseHelper.UC_BackupSet_DeleteBackupSetNodeDialog_Header, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Exceptions are not caught; in an async void handler they reach the dispatcher
                // unhandled.
                await this.ViewModel.DeleteBackupSetItemImplementation();
            }
        }

        /// <summary>
        /// The Logger
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
