using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Mellera.OnlineBackup.BaseResources;
using Mellera.OnlineBackup.UI.ViewModels.Settings;

namespace Mellera.OnlineBackup.UI.UserControls.Settings
{
    /// <summary>
    /// Interaction logic for General.xaml
    /// </summary>
    public partial class General : UserControl
    {
        public GeneralViewModel ViewModel { get { return (GeneralViewModel)this.DataContext; } }
        public Window Owner { get; set; }

        public General()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Triggered when create log file button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void createLogFileButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var logFileCreatedFilepath = await ViewModel.CreateLogFileAsync();
                // A null path means no file was created, and no message is shown.
                if (logFileCreatedFilepath != null)
                {
                    // Only the file name replaces the %filename% placeholder, so the full path
                    // stays out of the message.
                    var logFileCreatedFilename = System.IO.Path.GetFileName(logFileCreatedFilepath);
                    MessageBox.Show(this.Owner, PhraseHelper.InfoMsg_LogFileCreated_Message.Replace("%filename%", logFileCreatedFilename), PhraseHelper.InfoMsg_LogFileCreated_Title, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Triggered when remove deleted files checkbox is checked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void removeDeletedFilesCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            // Any failure, including sender not being a CheckBox, is logged only.
            try
            {
                //Will not show this question while the page is being loaded.
                if (this.IsLoaded)
                {
                    // Cancel or closing the box unchecks the box again; this raises Unchecked, not
                    // Checked, so the question is not asked twice.
                    if (MessageBox.Show(this.Owner, PhraseHelper.InfoMsg_RemoveDeletedFilesActivatedWarning_Message, PhraseHelper.InfoMsg_RemoveDeletedFilesActivatedWarning_Title, MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK)
                    {
                        (sender as CheckBox).IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Triggered when empty queues button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void emptyQueuesButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The confirmation is shown only if emptying finished without throwing.
                await ViewModel.EmptyQueuesImplementation();
                MessageBox.Show(this.Owner, PhraseHelper.InfoMsg_QueuesHasBeenEmptyed_Message, PhraseHelper.InfoMsg_QueuesHasBeenEmptyed_Title, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// The Logger
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    }
}
