/*
 * The first-run wizard window, which reacts to events from its view model and from two nested view
 * models. A save closes it with a true result. A started restore client closes it with no result.
 * A loaded backup set inserts the folder view. A Payment Required API error opens the
 * no-free-licenses dialog, and any other error shows a general message. On closing, the sign-in
 * token is removed unless the wizard was saved or the restore client is being started.
 */
namespace Mellera.OnlineBackup.UI.Views
{
	using Mellera.Api4.Wrapper.Exceptions;
	using Mellera.OnlineBackup.BaseResources;
	using Mellera.OnlineBackup.UI.Managers;
	using Mellera.OnlineBackup.UI.ViewModels;
	using System;
	using System.ComponentModel;
	using System.Reflection;
	using System.Windows;

	public partial class SetupWizard : Window
	{
		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Set only by the view-model constructor; every error handler depends on it.
		/// </summary>
		private IWindowManager m_WindowManager;

		#region Ctor

		public SetupWizard()
		{
			this.InitializeComponent();
		}

		public SetupWizard(SetupWizardViewModel setupWizardViewModel, IWindowManager windowManager) : this()
		{
			this.DataContext = setupWizardViewModel;
			this.m_WindowManager = windowManager;
			AttachEvents();
		}

		#endregion Ctor

		#region Prop

		public SetupWizardViewModel ViewModel
		{
			get { return (SetupWizardViewModel)DataContext; }
		}

		#endregion Prop

		#region Private methods

		/// <summary>
		/// Includes the nested BackupSet and Restore view models. DetachEvents mirrors this list
		/// exactly, so each handler is removed on closing.
		/// </summary>
		private void AttachEvents()
		{
			ViewModel.ViewModelError += ViewModel_ViewModelError;
			ViewModel.ViewModelSaved += ViewModel_ViewModelSaved;
			ViewModel.BackupSetViewModel.ViewModelLoaded += BackupSetViewModel_ViewModelLoaded;
			ViewModel.RestoreViewModel.ViewModelSaved += RestoreViewModel_ViewModelSaved;
		}

		private void DetachEvents()
		{
			ViewModel.ViewModelError -= ViewModel_ViewModelError;
			ViewModel.ViewModelSaved -= ViewModel_ViewModelSaved;
			ViewModel.BackupSetViewModel.ViewModelLoaded -= BackupSetViewModel_ViewModelLoaded;
			ViewModel.RestoreViewModel.ViewModelSaved -= RestoreViewModel_ViewModelSaved;
		}

		/// <summary>
		/// The folder view is inserted only once the backup set view model reports that its data
		/// has loaded.
		/// </summary>
		private void BackupSetViewModel_ViewModelLoaded(object sender, EventArgs e)
		{
			wizardStepBackupSet.InsertFolderView();
		}

		/// <summary>
		/// The restore client has been started: the wizard closes without a result, so the app
		/// exits and the sign-in is kept (Window_Closing).
		/// </summary>
		private void RestoreViewModel_ViewModelSaved(object sender, EventArgs e)
		{
			this.Close();
		}

		private void ViewModel_ViewModelSaved(object sender, EventArgs e)
		{
			this.DialogResult = true;
			this.Close();
		}

		/// <summary>
		/// ConfigureAwait(true) resumes on the UI thread, so the fallback message box runs on the
		/// dispatcher. The return keeps the generic error from being shown after the license
		/// dialog.
		/// </summary>
		private async void ViewModel_ViewModelError(object sender, Common.BaseClasses.ViewModelErrorEventArgs e)
		{
			if (e.ViewModelException is ApiException apiException && apiException.StatusCode == StatusCode.PaymentRequired)
			{
				try
				{
					//	No Free Licenses
					await this.m_WindowManager.ShowNoFreeLicensesDialogAsync(this).ConfigureAwait(true);
				}
				catch (Exception exc)
				{
					Logger.Error("Could not show OutOfLicense dialog.", exc);
					//fallback message
					this.m_WindowManager.ShowErrorMessage(this, PhraseHelper.ErrorMsg_General_GeneralError_Message);
				}
				return;
			}

			this.m_WindowManager.ShowErrorMessage(this, e.ViewModelException);
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			try
			{
				// Example: a save sets DialogResult to true and keeps the token. A restore start
				// sets StartRestoreClient and also keeps it. A plain close leaves DialogResult
				// null, so the token is removed.
				if (DialogResult != true && !ViewModel.ContextObject.StartRestoreClient)
					ViewModel.RemoveToken();

				DetachEvents();
				wizardStepBackupSet?.Dispose();
				ViewModel?.Dispose();
			}
			catch (Exception ex)
			{
				// Logged rather than rethrown, so a failure during cleanup does not interrupt the
				// window closing.
				Logger.Error(ex);
			}
		}

		#endregion Private methods
	}
}
