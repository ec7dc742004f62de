/*
 * Main window of the backup client, kept alive in the system tray. The constructor binds the view
 * model and subscribes to the UI message bus on a dispatcher fiber, so open-window and
 * notification messages are handled on the UI thread. View-model errors are sorted by exception
 * status code into one of several outcomes: a login dialog, a license dialog, a storage balloon,
 * an error message, or nothing. Closing the window normally just hides it to the tray. It only
 * really closes after TerminateWindow sets the shutdown flag, which Cleanup does from Dispose or
 * the finalizer.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using log4net;
using Retlang.Fibers;
using Mellera.OnlineBackup.BaseResources;
using Mellera.OnlineBackup.Common;
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.Common.Exceptions;
using Mellera.OnlineBackup.Common.Helpers;
using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.Common.Messaging.Messages;
using Mellera.OnlineBackup.CommonUI.Messaging;
using Mellera.OnlineBackup.CommonUI.Messaging.Messages;
using Mellera.OnlineBackup.UI.Managers;
using Mellera.OnlineBackup.UI.ViewModels;
using static Mellera.OnlineBackup.UI.Views.EventWindow;
using static Mellera.OnlineBackup.UI.Views.RecreateLicense;
using static Mellera.OnlineBackup.UI.Views.Settings;

namespace Mellera.OnlineBackup.UI
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window, IDisposable
	{
		private readonly IWindowManager m_WindowManager;
		private readonly IUiMessageBus m_MessageBus;
		/// <summary>
		/// Created in the constructor over the application dispatcher, so bus callbacks subscribed
		/// with it run on the UI thread.
		/// </summary>
		private readonly IFiber m_Fiber;
		private readonly IApplicationHelper m_ApplicationHelper;
		private readonly IConfigurationHelper m_ConfigurationHelper;
		/// <summary>
		/// The message behind the balloon now on screen. ShowNotification sets it, the
		/// balloon-closed handler clears it, and the click handler reads it to choose an action.
		/// </summary>
		private NotificationMessage m_CurrentNotificationMessage;
		/// <summary>
		/// While false, Window_Closing cancels every close and hides the window instead. Only
		/// TerminateWindow sets it.
		/// </summary>
		private bool m_ShutDownApplication;
		/// <summary>
		/// Read and written under lock(this) so that Dispose runs Cleanup at most once.
		/// </summary>
		private bool m_Disposed;
		private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		///     The view model for this view.
		/// </summary>
		private MainWindowViewModel ViewModel => (MainWindowViewModel) DataContext;

		/// <summary>
		///     Initializes a new instance of the MainWindow class.
		/// </summary>
		public MainWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Calls the parameterless constructor first, so the XAML elements such as notifyIcon exist
		/// before AttachEvents uses them.
		/// </summary>
		public MainWindow(MainWindowViewModel mainWindowViewModel, IWindowManager windowManager,
			IUiMessageBus bus, IApplicationHelper applicationHelper, IConfigurationHelper configurationHelper) : this()
		{
			// Tooltip duration metadata is overridden for the DependencyObject base type with
			// int.MaxValue milliseconds, so tooltips stay open as long as the pointer rests on
			// them.
			ToolTipService.ShowDurationProperty.OverrideMetadata(typeof(DependencyObject), new FrameworkPropertyMetadata(int.MaxValue));
			// WPF bindings format with en-US unless Language is set, so this makes numbers and
			// dates follow the user's culture.
			Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
			
			// Must come before AttachEvents, because the ViewModel property casts DataContext and
			// would be null before this.
			DataContext = mainWindowViewModel;
			m_WindowManager = windowManager;
			m_MessageBus = bus;
			m_ApplicationHelper = applicationHelper;
			m_ConfigurationHelper = configurationHelper;
			m_Fiber = new DispatcherFiber(Application.Current.Dispatcher);
			// The fiber must be started before subscribing, or bus messages would not be run.
			m_Fiber.Start();

			AttachEvents();
			m_MessageBus.OnOpenMainWindow.Subscribe(m_Fiber, OnOpenMainWindow);
			m_MessageBus.OnNotification.Subscribe(m_Fiber, OnNotificationMessage);
			
			// On autostart the window starts hidden. Window_Loaded then shows the started balloon
			// instead of opening the window.
			if (m_ApplicationHelper.IsAutostart)
			{
				WindowState = WindowState.Minimized;
				MinimizeToTray();
			}
		}

		private void AttachEvents()
		{
			ViewModel.ViewModelError += ViewModel_ViewModelError;
			notifyIcon.TrayBalloonTipClicked += notifyIcon_TrayBalloonTipClicked;
			notifyIcon.TrayBalloonTipClosed += notifyIcon_TrayBalloonTipClosed;
		}
		
		private void DetachEvents()
		{
			ViewModel.ViewModelError -= ViewModel_ViewModelError;
			notifyIcon.TrayBalloonTipClicked -= notifyIcon_TrayBalloonTipClicked;
			notifyIcon.TrayBalloonTipClosed -= notifyIcon_TrayBalloonTipClosed;
		}

		/// <summary>
		/// Brings the window back from the tray. Setting Topmost to true and then false raises it
		/// above other windows without pinning it there.
		/// </summary>
		internal void OpenWindow()
		{
			InvalidateMeasure();
			Visibility = Visibility.Visible;
			ShowInTaskbar = true;
			Show();
			InvalidateVisual();
			WindowState = WindowState.Normal;
			Topmost = true;
			Topmost = false;
			Focus();
		}

		public void MinimizeToTray()
		{
			Visibility = Visibility.Hidden;
			ShowInTaskbar = false;
		}

		/// <summary>
		/// The flag is set before Close so that Window_Closing lets this close through instead of
		/// cancelling it.
		/// </summary>
		private void TerminateWindow()
		{
			Visibility = Visibility.Hidden;
			notifyIcon.Visibility = Visibility.Hidden;
			m_ShutDownApplication = true;
			Close();
		}

		#region Event Handlers

		/// <summary>
		/// The tray icon is shown before the data load, so it is present even if loading throws.
		/// Such an exception is only logged.
		/// </summary>
		private async void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				notifyIcon.Visibility = Visibility.Visible;
				await ViewModel.LoadViewModelDataAsync();

				if (!m_ApplicationHelper.IsAutostart)
				{
					OpenWindow();
				}
				else
				{
					m_MessageBus.OnNotification.Publish(new ApplicationStartedNotificationMessage());
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
			}
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// A user close becomes a minimize, followed by hiding to the tray 400 ms later, and
			// the real close is cancelled.
			if (!m_ShutDownApplication)
			{
				WindowState = WindowState.Minimized;
				WpfHelper.DelayAction(MinimizeToTray, TimeSpan.FromMilliseconds(400));
				e.Cancel = true;
			}
		}

		private async void mainMenuBackupSet_Click(object sender, RoutedEventArgs e)
		{
			await m_WindowManager.ShowSettingsDialog(this, SettingsTab.BackupSet);
		}

		private void ctxOpen_Click(object sender, RoutedEventArgs e)
		{
			OpenWindow();
		}

		/// <summary>
		/// The managers stop until Resume is chosen or the restart timer has run out.
		/// </summary>
		private void ctxPause_Click(object sender, RoutedEventArgs e)
		{
			ViewModel.Pause.Execute(null);
			// TotalMinutes is cast to int, which truncates: a 90-second delay would be reported as
			// 1 minute.
			m_MessageBus.OnNotification.Publish(new ApplicationPausedNotificationMessage((int)MainWindowViewModel.RestartDelay.TotalMinutes));
		}

		private void ctxResume_Click(object sender, RoutedEventArgs e)
		{
			ViewModel.Resume.Execute(null);
		}

		private void ctxExit_Click(object sender, RoutedEventArgs e)
		{
			// Opens the window first, so the confirmation box has a visible owner.
			OpenWindow();

			var result = MessageBox.Show(this, PhraseHelper.MainWindow_ExitDialog_Message,
				PhraseHelper.MainWindow_ExitDialog_Header, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
			if (result == MessageBoxResult.OK)
			{
				App.ExitApplication();
			}
		}

		/// <summary>
		///     Displays a message if a view-model error occurs.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event arguments.</param>
		private async void ViewModel_ViewModelError(object sender, ViewModelErrorEventArgs e)
		{
			// Set only when handling the error itself throws. The state is moved to error after
			// the try block.
			var exceptionOccurs = false;

			try
			{
				// Each as-cast gives null for any other exception type. A null StatusCode then
				// makes every == comparison false and every != comparison true.
				var backupManagerException = e.ViewModelException as BackupManagerException;
				var uploadManagerException = e.ViewModelException as UploadManagerException;
				var deleteManagerException = e.ViewModelException as DeleteManagerException;

				// Login-related codes from either manager open the login dialog. Only a true
				// result resumes the current state.
				if (backupManagerException?.StatusCode == BackupManagerExceptionStatusCode.ShowLoginDialog
				    || uploadManagerException?.StatusCode == UploadManagerExceptionStatusCode.ShowLoginDialog
				    || backupManagerException?.StatusCode == BackupManagerExceptionStatusCode.Unauthorized
				    || uploadManagerException?.StatusCode == UploadManagerExceptionStatusCode.Unauthorized
				    || backupManagerException?.StatusCode == BackupManagerExceptionStatusCode.SessionExpired
				    || uploadManagerException?.StatusCode == UploadManagerExceptionStatusCode.SessionExpired)
				{
					try
					{
						var username = await m_ApplicationHelper.GetUsernameAsync();
						var result = await m_WindowManager.ShowLoginDialog(this, username);
						if (result == true) ViewModel.CurrentState.OnResume();
					}
					catch (Exception exception)
					{
						// If the login dialog cannot be shown, the original view-model exception
						// is reported instead.
						Logger.Error("Could not show login window.", exception);
						m_WindowManager.ShowErrorMessage(this, e.ViewModelException);
					}
				}
				else if (backupManagerException?.StatusCode == BackupManagerExceptionStatusCode.ConfigurationFileChanged
				         || uploadManagerException?.StatusCode == UploadManagerExceptionStatusCode.PcIsNotLinked)
				{
					var result = await m_WindowManager.ShowRecreateLicenseDialog(this);
					if (result == RecreateLicenseDialogResult.RecreateLicense)
						ViewModel.CurrentState.OnScanNow();
					else if (result == RecreateLicenseDialogResult.Unlink)
						await ViewModel.UnlinkAccountAsync();
				}
				else
				{
					// Errors with these codes are dropped without any message.
					var isIgnored = backupManagerException?.StatusCode == BackupManagerExceptionStatusCode.FCCMustRenameSource
					                || uploadManagerException?.StatusCode == UploadManagerExceptionStatusCode.RejectedBackupItemNameRestrictions
					                || deleteManagerException?.StatusCode == DeleteManagerExceptionStatusCode.RejectedBackupItemNameRestrictions
					                || backupManagerException?.StatusCode == BackupManagerExceptionStatusCode.InternetProtectionContradictsCurrentState
					                || uploadManagerException?.StatusCode == UploadManagerExceptionStatusCode.UploadIsBlockedByServer
					                || deleteManagerException?.StatusCode == DeleteManagerExceptionStatusCode.DeleteIsBlockedByServer;

					if (!isIgnored)
					{
						if (uploadManagerException?.StatusCode == UploadManagerExceptionStatusCode.InsufficientStorage)
						{
							m_MessageBus?.OnNotification.Publish(new InsufficientStorageNotificationMessage());
						}
						else if (backupManagerException?.StatusCode != BackupManagerExceptionStatusCode.ConnectionClosed
						         && uploadManagerException?.StatusCode != UploadManagerExceptionStatusCode.ConnectionClosed
						         && uploadManagerException?.StatusCode != UploadManagerExceptionStatusCode.OperationCanceled
						         && deleteManagerException?.StatusCode != DeleteManagerExceptionStatusCode.ConnectionClosed)
						{
							m_WindowManager.ShowErrorMessage(this, e.ViewModelException);
						}
					}
				}
			}
			catch (Exception exception)
			{
				exceptionOccurs = true;
				Logger.Error(exception);
			}

			if (exceptionOccurs)
				ViewModel.CurrentState.OnError();
		}

		/// <summary>
		/// Storage info is refreshed each time the tray context menu opens.
		/// </summary>
		private async void ContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			await ViewModel.UpdateStorageInfoAsync();
		}

		private async void ctxBrowseWeb_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				await ViewModel.LaunchWebsiteImplementationAsync();
			}
			catch (Exception exception)
			{
				Logger.Error(exception);
			}
		}

		private async void ctxManageAccount_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				await ViewModel.LaunchManageAccountImplementationAsync();
			}
			catch (Exception exception)
			{
				Logger.Error(exception);
			}
		}

		/// <summary>
		/// Called when you click the hyperlink for unuploadable items
		/// Will open up the event window on the tab for current events
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event</param>
		private void numberOfUnuploadableItemsHyperLink_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Opens the event window on the unuploaded tab.
				m_WindowManager.ShowEventWindowDialog(this, EventTab.Unuploaded);
			}
			catch (Exception exception)
			{
				Logger.Error(exception);
			}
		}

		private async void hasMissingBackupSetNodesHyperLink_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				await m_WindowManager.ShowSettingsDialog(this, SettingsTab.BackupSet);
			}
			catch (Exception exception)
			{
				Logger.Error(exception);
			}
		}

		/// <summary>
		/// Called from the messagebus. Since this is running on the specific fiber thread
		/// everyone will only get this event once.
		/// </summary>
		/// <param name="obj">Nothing</param>
		private void OnOpenMainWindow(EmptyMessage obj)
		{
			OpenWindow();
		}

		/// <summary>
		/// Called from the messagebus. Since this is running on the specific fiber thread
		/// everyone will only get this event once.
		/// </summary>
		/// <param name="obj">Notification</param>
		private async void OnNotificationMessage(NotificationMessage obj)
		{
			try
			{
				await ShowNotification(obj);
			}
			catch (Exception exception)
			{
				Logger.Error(exception);
			}
		}

		/// <summary>
		/// Returns early, without recording the message, when notifications are turned off in the
		/// application settings.
		/// </summary>
		private async Task ShowNotification(NotificationMessage msg, CancellationToken cancellationToken = default)
		{

			if (!await m_ApplicationHelper.GetShowNotificationAsync(cancellationToken)) return;

			// Any open balloon is closed before the new message is recorded, so the click handler
			// acts on the newest one.
			notifyIcon.CloseBalloon();
			m_CurrentNotificationMessage = msg;

			// Each message type maps to its own phrase. A type not listed here shows nothing, but
			// it is still stored as the current message.
			if (msg is UploadFinishedSuccessfulyNotificationMessage)
			{
				notifyIcon.ShowBalloonTip(PhraseHelper.NotificationMessageGeneralTitle,
					PhraseHelper.NotificationMessageText_UploadFinishedSuccessfuly,
					Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Info);
			}
			else if (msg is UploadFinishedWithErrorsNotificationMessage)
			{
				notifyIcon.ShowBalloonTip(PhraseHelper.NotificationMessageGeneralTitle,
					PhraseHelper.NotificationMessageText_UploadFinishedWithErrors,
					Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Info);
			}
			else if (msg is ApplicationStartedNotificationMessage)
			{
				notifyIcon.ShowBalloonTip(PhraseHelper.NotificationMessageGeneralTitle,
					PhraseHelper.NotificationMessageText_ApplicationStarted,
					Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Info);
			}
			else if (msg is ApplicationPausedNotificationMessage applicationPausedMessage)
			{
				// The %minutes% placeholder is replaced with the count, so 30 minutes puts "30" in
				// the text.
				var minutes = applicationPausedMessage.Minutes;
				notifyIcon.ShowBalloonTip(PhraseHelper.NotificationMessageGeneralTitle,
					PhraseHelper.NotificationMessageText_ApplicationPaused
						.Replace("%minutes%", minutes.ToString()),
					Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Info);
			}
			else if (msg is InsufficientStorageNotificationMessage)
			{
				notifyIcon.ShowBalloonTip(PhraseHelper.NotificationMessageGeneralTitle,
					PhraseHelper.NotificationMessageText_InsufficientStorage,
					Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Warning);
			}
			else if (msg is TrialEndedNotificationMessage)
			{
				notifyIcon.ShowBalloonTip(PhraseHelper.NotificationMessageGeneralTitle,
					PhraseHelper.NotificationMessageText_TrialEnded,
					Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Warning);
			}
			else if (msg is TrialInfoNotificationMessage trialMessage)
			{
				// Same substitution with %days%, e.g. 5 days left gives "5".
				var daysLeft = trialMessage.DaysLeft;
				notifyIcon.ShowBalloonTip(PhraseHelper.NotificationMessageGeneralTitle,
					PhraseHelper.NotificationMessageText_TrialInfo
						.Replace("%days%", daysLeft.ToString()),
					Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Warning);
			}
		}

		/// <summary>
		/// Started and upload-finished balloons open the window. Trial and storage balloons open
		/// the manage-account page. A null message, after the balloon closed, does nothing.
		/// </summary>
		private async void notifyIcon_TrayBalloonTipClicked(object sender, RoutedEventArgs e)
		{
			if (m_CurrentNotificationMessage is ApplicationStartedNotificationMessage)
			{
				OpenWindow();
			}
			else if (m_CurrentNotificationMessage is UploadFinishedSuccessfulyNotificationMessage)
			{
				OpenWindow();
			}
			else if (m_CurrentNotificationMessage is UploadFinishedWithErrorsNotificationMessage)
			{
				OpenWindow();
			}
			else if (m_CurrentNotificationMessage is TrialEndedNotificationMessage)
			{
				await ViewModel.LaunchManageAccountImplementationAsync();
			}
			else if (m_CurrentNotificationMessage is TrialInfoNotificationMessage)
			{
				await ViewModel.LaunchManageAccountImplementationAsync();
			}
			else if (m_CurrentNotificationMessage is InsufficientStorageNotificationMessage)
			{
				await ViewModel.LaunchManageAccountImplementationAsync();
			}
		}

		private void notifyIcon_TrayBalloonTipClosed(object sender, RoutedEventArgs e)
		{
			// Cleared so that a later click cannot act on a balloon that is gone.
			m_CurrentNotificationMessage = null;
		}
		#endregion
		#region Dispose logic
		/// <summary>
		/// Runs only if Dispose was never called, because Dispose suppresses finalization.
		/// </summary>
		~MainWindow()
		{
			Cleanup();
		}

		/// <summary>
		/// Disposes the view model, then really closes the window and hides the tray icon. Any
		/// exception is swallowed, so neither Dispose nor the finalizer throws.
		/// </summary>
		private void Cleanup()
		{
			try
			{
				ViewModel?.Dispose();
				TerminateWindow();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Uses the same lock as Dispose, so the flag read matches the latest write.
		/// </summary>
		private bool Disposed
		{
			get
			{
				lock (this)
				{
					return m_Disposed;
				}
			}
		}

		/// <summary>
		///     Implementation of <see cref="IDisposable" />.
		/// </summary>
		public void Dispose()
		{
			// The check, Cleanup and setting the flag happen under one lock, so concurrent calls
			// clean up only once.
			lock (this)
			{
				if (!m_Disposed)
				{
					Cleanup();
					m_Disposed = true;
					GC.SuppressFinalize(this);
				}
			}
		}
		#endregion

		private void lowerAreaButton_EventLists_Click(object sender, RoutedEventArgs e)
		{
			// Opens the event window on the history tab.
			m_WindowManager.ShowEventWindowDialog(this, EventTab.History);
		}

		private void lowerAreaButton_Restore_Click(object sender, RoutedEventArgs e)
		{
			// Starts the separate restore client, then minimizes and hides to the tray after 400
			// ms, as a user close does.
			m_ApplicationHelper.StartRestoreClient();
			WindowState = WindowState.Minimized;
			WpfHelper.DelayAction(MinimizeToTray, TimeSpan.FromMilliseconds(400));
		}

		private async void lowerAreaButton_Settings_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Settings open on the backup-set tab, like the main-menu entry.
				await m_WindowManager.ShowSettingsDialog(this, SettingsTab.BackupSet);
			}
			catch (Exception exception)
			{
				Logger.Error(exception);
			}
		}

		private async void goToWebsiteHyperLink_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				await ViewModel.LaunchWebsiteImplementationAsync();
			}
			catch (Exception exception)
			{
				Logger.Error(exception);
			}
		}

		private async void helpHyperLink_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Exceptions from opening the support page are logged and not shown.
				await ViewModel.LaunchSupportUrlImplementationAsync();
			}
			catch (Exception exception)
			{
				Logger.Error(exception);
			}
		}

		private async void upgradeHyperLink_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The upgrade link goes to the same manage-account page as the tray entry.
				await ViewModel.LaunchManageAccountImplementationAsync();
			}
			catch (Exception exception)
			{
				Logger.Error(exception);
			}
		}

		/// <summary>
		/// Restoring the window to Normal, for example from the taskbar, runs OpenWindow so the
		/// taskbar button and focus come back too.
		/// </summary>
		private void Window_StateChanged(object sender, EventArgs e)
		{
			if (WindowState != WindowState.Normal) return;
			OpenWindow();
		}
	}
}
