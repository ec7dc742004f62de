using System;
using System.Reflection;
using System.Windows;

using log4net;

using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.RestoreUI.Managers;
using Mellera.OnlineBackup.RestoreUI.ViewModels;

namespace Mellera.OnlineBackup.RestoreUI
{
	/// <summary>
	/// Shown as a dialog: true once the restore queue is saved, false when cancelled.
	/// </summary>
	public partial class RestoreWizard : Window
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private readonly IWindowManager m_WindowManager;

		public RestoreWizardViewModel ViewModel
		{
			// The cast throws if DataContext is set to another type, and gives null while
			// DataContext is unset.
			get { return (RestoreWizardViewModel)DataContext; }
		}

		public RestoreWizard()
		{
			InitializeComponent();
		}

		public RestoreWizard(RestoreWizardViewModel restoreWizardViewModel, IWindowManager windowManager) : this()
		{
			DataContext = restoreWizardViewModel;
			m_WindowManager = windowManager;
			// Both handlers are removed in Window_Closed so the view model keeps no reference to
			// this window after it closes.
			ViewModel.ViewModelError += ViewModel_ViewModelError;
			ViewModel.ViewModelSaved += ViewModel_ViewModelSaved;
		}

		private void ViewModel_ViewModelSaved(object sender, EventArgs e)
		{
			// Closes the dialog with true.
			DialogResult = true;
		}

		private void ViewModel_ViewModelError(object sender, ViewModelErrorEventArgs e)
		{
			m_WindowManager.ShowErrorMessage(this, e.ViewModelException);
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			try
			{
				ViewModel.ViewModelError -= ViewModel_ViewModelError;
				ViewModel.ViewModelSaved -= ViewModel_ViewModelSaved;
				// The view model is disposed here, after unsubscribing. Failures are only logged,
				// so closing always completes.
				ViewModel.Dispose();
			}
			catch (Exception ex)
			{
				logger.Error(ex);
			}
		}
	}
}
