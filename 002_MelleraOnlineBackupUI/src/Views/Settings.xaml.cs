/*
 * A tabbed settings window that relays the view model's events. A save closes the window with a
 * true dialog result, and an error is shown through the window manager. Closing unhooks those
 * events, disposes the view model, and cancels and disposes the window's own token source.
 */
namespace Mellera.OnlineBackup.UI.Views
{
	using Mellera.OnlineBackup.UI.Managers;
	using Mellera.OnlineBackup.UI.ViewModels;
	using System;
	using System.ComponentModel;
	using System.Globalization;
	using System.Reflection;
	using System.Threading;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Markup;

	public partial class Settings : Window
	{
		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		private readonly IWindowManager m_WindowManager;
		private readonly CancellationTokenSource m_CancellationTokenSource;

		#region Ctor

		/// <summary>
		/// Sets Language from the current culture, so formatting in bindings follows it. Then it
		/// makes this window the Owner of each of the five tab user controls.
		/// </summary>
		public Settings()
		{
			this.InitializeComponent();
			this.Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
			this.accountUserControl.Owner = this;
			this.backupSetUserControl.Owner = this;
			this.generalUserControl.Owner = this;
			this.proxyUserControl.Owner = this;
			this.scheduleUserControl.Owner = this;
			this.m_CancellationTokenSource = new CancellationTokenSource();
		}

		/// <summary>
		/// Chains to this() so that InitializeComponent runs first. AttachEvents must come after
		/// DataContext is set, because it dereferences ViewModel.
		/// </summary>
		public Settings(SettingsViewModel settingsViewModel, IWindowManager windowManager) : this()
		{
			this.DataContext = settingsViewModel;
			this.m_WindowManager = windowManager;
			AttachEvents();
		}

		#endregion Ctor

		#region Prop

		/// <summary>
		/// A direct cast: it is null when DataContext is unset and throws if DataContext holds
		/// another type.
		/// </summary>
		public SettingsViewModel ViewModel
		{
			get { return (SettingsViewModel)DataContext; }
		}

		#endregion Prop

		#region Methods

		/// <summary>
		/// An undefined enum value throws before the selected tab changes.
		/// </summary>
		public void SetTabActive(SettingsTab tab)
		{
			TabItem tabItem = null;
			switch (tab)
			{
				case SettingsTab.Account:
					tabItem = this.accountTabItem;
					break;

				case SettingsTab.General:
					tabItem = this.generalSetTabItem;
					break;

				case SettingsTab.Proxy:
					tabItem = this.proxyTabItem;
					break;

				case SettingsTab.Schedule:
					tabItem = this.scheduleTabItem;
					break;

				case SettingsTab.BackupSet:
					tabItem = this.backupSetTabItem;
					break;

				default:
					throw new ArgumentOutOfRangeException(nameof(tab));
			}
			this.settingsTabControl.SelectedItem = tabItem;
		}

		#region Private methods

		private void AttachEvents()
		{
			ViewModel.ViewModelSaved += ViewModel_ViewModelSaved;
			ViewModel.ViewModelError += ViewModel_ViewModelError;
		}

		private void DetachEvents()
		{
			ViewModel.ViewModelSaved -= ViewModel_ViewModelSaved;
			ViewModel.ViewModelError -= ViewModel_ViewModelError;
		}

		#endregion Private methods

		#endregion Methods

		#region EventHandlers

		/// <summary>
		/// WPF accepts a DialogResult only on a window opened with ShowDialog.
		/// </summary>
		private void ViewModel_ViewModelSaved(object sender, EventArgs e)
		{
			this.DialogResult = true;
			this.Close();
		}

		/// <summary>
		/// The window passes itself to ShowErrorMessage, which receives it along with the error.
		/// </summary>
		private void ViewModel_ViewModelError(object sender, Common.BaseClasses.ViewModelErrorEventArgs e)
		{
			this.m_WindowManager.ShowErrorMessage(this, e.ViewModelException);
		}

		/// <summary>
		/// Detaching first means the disposed view model no longer keeps references to this
		/// window's handlers.
		/// </summary>
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// Null checks because the parameterless constructor leaves DataContext unset.
			if (ViewModel != null)
				DetachEvents();
			ViewModel?.Dispose();
			this.m_CancellationTokenSource?.Cancel();
			this.m_CancellationTokenSource?.Dispose();
		}

		#endregion EventHandlers

		public enum SettingsTab
		{
			Account,
			General,
			Proxy,
			Schedule,
			BackupSet
		}
	}
}
