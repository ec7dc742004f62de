/*
 * Edits a backup set, driven by an EditBackupSetViewModel set as DataContext. Once the window has
 * loaded, it asks the backupSetConfigurator control to insert its folder view. A save from the
 * view model sets DialogResult to true and closes the window, after which the caller can read
 * Result, which forwards the view model's result. Errors raised by the view model go to the window
 * manager, and closing detaches handlers and disposes both the view model and the configurator.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;

using log4net;

using Mellera.OnlineBackup.BaseResources;
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.UI.Managers;
using Mellera.OnlineBackup.UI.UserControls;
using Mellera.OnlineBackup.UI.ViewModels;


namespace Mellera.OnlineBackup.UI.Views {

	public partial class EditBackupSet : Window {

		private readonly IWindowManager m_WindowManager;

		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public EditBackupSetViewModel ViewModel {
			get { return (EditBackupSetViewModel)DataContext; }
		}

		/// <summary>
		/// Reads through to the view model on each access, so it relies on DataContext still
		/// holding that view model.
		/// </summary>
		public IBackupSet Result {
			get { return ViewModel.Result; }
		}


		public EditBackupSet() {
			InitializeComponent();
		}

		public EditBackupSet(EditBackupSetViewModel editBackupSetViewModel, IWindowManager windowManager) : this() {
			DataContext = editBackupSetViewModel;
			m_WindowManager = windowManager;
			AttachEvents();
		}


		private void AttachEvents() {
			ViewModel.ViewModelSaved += ViewModel_ViewModelSaved;
			ViewModel.ViewModelError += ViewModel_ViewModelError;
		}

		private void DetachEvents() {
			ViewModel.ViewModelSaved -= ViewModel_ViewModelSaved;
			ViewModel.ViewModelError -= ViewModel_ViewModelError;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {
			// A failure here is logged and reported with a general error message instead of
			// letting the exception escape the Loaded handler.
			try {
				backupSetConfigurator.InsertFolderView();
			}
			catch(Exception ex) {
				logger.Error(ex);
				MessageBox.Show(PhraseHelper.ErrorMsg_General_GeneralError_Message, PhraseHelper.ErrorMsg_Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void ViewModel_ViewModelSaved(object sender, EventArgs e) {
			DialogResult = true;
			Close();
		}


		private void ViewModel_ViewModelError(object sender, ViewModelErrorEventArgs e) {
			m_WindowManager.ShowErrorMessage(this, e.ViewModelException);
		}

		private void Window_Closing(object sender, CancelEventArgs e) {
			DetachEvents();
			ViewModel?.Dispose();
			backupSetConfigurator?.Dispose();
		}


	}

}
