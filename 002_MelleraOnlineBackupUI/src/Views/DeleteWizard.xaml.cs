/*
 * Hosts a deletion wizard whose logic lives in a DeleteWizardViewModel passed in as the
 * DataContext. The window subscribes to the view model's error and saved events. Errors go to the
 * window manager. A save closes the window and shows a completion message. Closing detaches those
 * handlers and disposes the view model.
 */
using System;
using System.Reflection;
using System.Windows;

using log4net;

using Mellera.OnlineBackup.BaseResources;
using Mellera.OnlineBackup.UI.Managers;
using Mellera.OnlineBackup.UI.ViewModels;


namespace Mellera.OnlineBackup.UI.Views {
	
	
	public partial class DeleteWizard : Window {
		
		private readonly IWindowManager m_WindowManager;

		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		internal DeleteWizardViewModel ViewModel { 
			get { return (DeleteWizardViewModel)DataContext; }
		}


		public DeleteWizard() {
			InitializeComponent();
		}

		/// <summary>
		/// DataContext must be set before AttachEvents, since ViewModel reads it and would return
		/// null otherwise.
		/// </summary>
		public DeleteWizard(DeleteWizardViewModel deleteWizardViewModel, IWindowManager windowManager) : this() {
			DataContext = deleteWizardViewModel;
			m_WindowManager = windowManager;
			AttachEvents();
		}


		private void AttachEvents() {
			ViewModel.ViewModelError += ViewModel_ViewModelError;
			ViewModel.ViewModelSaved += ViewModel_ViewModelSaved;
		}


		private void ViewModel_ViewModelSaved(object sender, EventArgs e) {
			Close();
			MessageBox.Show(this, PhraseHelper.Dialog_DeleteWizardFinished_Message, PhraseHelper.Dialog_DeleteWizardFinished_Header, MessageBoxButton.OK, MessageBoxImage.Information);
		}


		private void ViewModel_ViewModelError(object sender, Common.BaseClasses.ViewModelErrorEventArgs e) {
			m_WindowManager.ShowErrorMessage(this, e.ViewModelException);
		}

		private void DetachEvents() {
			ViewModel.ViewModelError -= ViewModel_ViewModelError;
			ViewModel.ViewModelSaved -= ViewModel_ViewModelSaved;
		}

		private void Window_Closed(object sender, EventArgs e) {
			try {
				DetachEvents();

				// Handlers are removed first so the disposed view model holds no reference back to
				// this window; any failure here is logged rather than rethrown.
				ViewModel?.Dispose();
			}
			catch(Exception ex) {
				logger.Error(ex);
			}
		}


		private void cancelButton_Click(object sender, RoutedEventArgs e) {
			Close();
		}

	}

}
