/*
 * Lets the user either unlink or recreate a license through a RecreateLicenseViewModel held as
 * DataContext. Each button records its choice in Result before calling the matching view model
 * method, so the caller can tell which path ran; if the window closes any other way, Result stays
 * NotSet. A save from the view model sets DialogResult true and closes the window, and errors go
 * to the window manager. The Closed handler detaches both handlers and disposes the view model.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Threading;

using log4net;

using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.UI.Managers;
using Mellera.OnlineBackup.UI.ViewModels;


namespace Mellera.OnlineBackup.UI.Views {
	public partial class RecreateLicense : Window {
		public enum RecreateLicenseDialogResult {
			NotSet,
			Unlink,
			RecreateLicense
		}

		private readonly IWindowManager m_WindowManager;

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public RecreateLicenseDialogResult Result { get; private set; }

		public RecreateLicenseViewModel ViewModel {
			get { return (RecreateLicenseViewModel)DataContext; }
		}


		public RecreateLicense() {
			InitializeComponent();
		}

		public RecreateLicense(RecreateLicenseViewModel recreateLicenseViewModel, IWindowManager windowManager) : this() {
			DataContext = recreateLicenseViewModel;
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

		private void ViewModel_ViewModelSaved(object sender, EventArgs e) {
			DialogResult = true;
			Close();
		}


		private void ViewModel_ViewModelError(object sender, ViewModelErrorEventArgs e) {
			m_WindowManager.ShowErrorMessage(this, e.ViewModelException);
		}


		private void unlinkButton_Click(object sender, RoutedEventArgs e) {
			// Result is set before the call, so it already reads Unlink if the view model saves
			// and closes the window during the call.
			Result = RecreateLicenseDialogResult.Unlink;
			ViewModel.UnlinkImplementation();
		}

		private async void reCreateLicenseButton_Click(object sender, RoutedEventArgs e) {
			Result = RecreateLicenseDialogResult.RecreateLicense;
			// Given CancellationToken.None, this call cannot be cancelled through its token.
			await ViewModel.RecreateLicenseImplementation(CancellationToken.None);
		}

		private void Window_Closed(object sender, EventArgs e) {
			DetachEvents();
			ViewModel?.Dispose();
		}


	}

}
