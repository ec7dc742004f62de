/*
 * Code-behind for the account settings page, which handles unlinking the client and opening the
 * clean-backup dialog. Both handlers read the view model from DataContext and use Owner as the
 * parent of the dialogs they show.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Mellera.OnlineBackup.BaseResources;
using Mellera.OnlineBackup.UI.ViewModels.Settings;

namespace Mellera.OnlineBackup.UI.UserControls.Settings
{
    /// <summary>
    /// Interaction logic for Account.xaml
    /// </summary>
    public partial class Account : UserControl
    {
        /// <summary>
        /// Casts DataContext on every read, so it throws InvalidCastException if DataContext holds
        /// any other type.
        /// </summary>
        public AccountViewModel ViewModel { get { return (AccountViewModel)this.DataContext; } }
        public Window Owner { get; set; }

        public Account()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Triggered when unlink button is clicked.
        /// Used to unlink the backup client from the online server.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void unlinkButton_Click(object sender, RoutedEventArgs e)
        {
            // The restore check runs before the user is asked to confirm, so an ongoing restore
            // blocks unlinking outright.
            if (await this.ViewModel.IsRestoreOngoingAsync())
            {
                MessageBox.Show(this.Owner, PhraseHelper.UC_Account_UnlinkRestoreError_Message, PhraseHelper.UC_Account_UnlinkRestoreError_Header, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                // Only a Yes answer unlinks; No closes the dialog and leaves the link unchanged.
                if (MessageBox.Show(this.Owner, PhraseHelper.UC_Account_UnlinkDialog_Message, PhraseHelper.UC_Account_UnlinkDialog_Header, MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.Yes)
                {
                    await this.ViewModel.UnlinkImplementation();
                }
            }
        }

        private async void cleanBackup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await this.ViewModel.WindowManager.ShowCleanBackupDialog(this.Owner);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the user sees no message when the dialog
                // fails.
                logger.Error(ex);
            }
        }

        /// <summary>
        /// The Logger
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
