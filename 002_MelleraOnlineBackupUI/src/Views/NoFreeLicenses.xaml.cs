/*
 * Wraps a NoFreeLicensesViewModel held as DataContext. Unlike the other dialogs, it closes on the
 * view model's CloseWindowRequested event without setting DialogResult. View model errors are
 * routed to the window manager, and closing detaches both handlers and disposes the view model.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;

using log4net;

using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.UI.Managers;
using Mellera.OnlineBackup.UI.ViewModels;


namespace Mellera.OnlineBackup.UI.Views {

	public partial class NoFreeLicenses : Window {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IWindowManager m_WindowManager;


		public NoFreeLicensesViewModel ViewModel {
			get { return (NoFreeLicensesViewModel)DataContext; }
		}


		public NoFreeLicenses() {
			InitializeComponent();
		}

		public NoFreeLicenses(NoFreeLicensesViewModel noFreeLicensesViewModel, IWindowManager windowManager) : this() {
			// Makes bound values format in the current culture instead of WPF's default en-US.
			this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
			DataContext = noFreeLicensesViewModel;
			m_WindowManager = windowManager;
			// Handlers are attached only after DataContext is set, because ViewModel reads it.
			AttachEvents();
		}


		private void AttachEvents() {
			ViewModel.ViewModelError += ViewModel_ViewModelError;
			ViewModel.CloseWindowRequested += ViewModel_CloseWindowRequested;
		}

		private void DetachEvents() {
			ViewModel.ViewModelError -= ViewModel_ViewModelError;
			ViewModel.CloseWindowRequested -= ViewModel_CloseWindowRequested;
		}

		private void ViewModel_ViewModelError(object sender, ViewModelErrorEventArgs e) {
			m_WindowManager.ShowErrorMessage(this, e.ViewModelException);
		}

		private void ViewModel_CloseWindowRequested(object sender, EventArgs e) {
			// No DialogResult is set, so a caller using ShowDialog gets false back.
			Close();
		}

		private void Window_Closing(object sender, CancelEventArgs e) {
			DetachEvents();
			ViewModel?.Dispose();
		}


	}

}
