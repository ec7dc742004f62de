/*
 * Presents event lists on four tabs (history, unuploaded, deserted and upload queue) over an
 * EventWindowViewModel held as DataContext, and callers can choose the visible tab with
 * SetTabActive. A save from the view model sets DialogResult true and closes the window, and
 * errors go to the window manager. The window owns a CancellationTokenSource that it cancels and
 * disposes while closing, after detaching handlers and disposing the view model.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using log4net;

using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.UI.Managers;
using Mellera.OnlineBackup.UI.ViewModels;


namespace Mellera.OnlineBackup.UI.Views {

	public partial class EventWindow : Window {
		public enum EventTab {
			History,
			Unuploaded,
			Deserted,
			UploadQueue,
		}


		private readonly IWindowManager m_WindowManager;
		private readonly CancellationTokenSource m_CancellationTokenSource;

		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public EventWindowViewModel ViewModel {
			get { return (EventWindowViewModel)DataContext; }
		}


		public EventWindow() {
			InitializeComponent();
		}

		public EventWindow(EventWindowViewModel eventWindowViewModel, IWindowManager windowManager) : this() {
			// WPF bindings format with en-US unless Language is set, so this makes dates and
			// numbers follow the current culture.
			Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
			DataContext = eventWindowViewModel;
			m_WindowManager = windowManager;
			m_CancellationTokenSource = new CancellationTokenSource();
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

		public void SetTabActive(EventTab tab) {
			TabItem tabItem = null;
			switch(tab) {
				case EventTab.History:
					tabItem = historyTabItem;
					break;
				case EventTab.Unuploaded:
					tabItem = unUploadedTabItem;
					break;
				case EventTab.Deserted:
					tabItem = desertedFilesTabItem;
					break;
				case EventTab.UploadQueue:
					tabItem = uploadQueueTabItem;
					break;
				// Any value outside the four defined members throws instead of leaving the current
				// selection unchanged.
				default:
					throw new NotImplementedException();
			}
			eventTabControl.SelectedItem = tabItem;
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
			// Cancel has to come before Dispose, because calling Cancel on a disposed source
			// throws ObjectDisposedException.
			m_CancellationTokenSource.Cancel();
			m_CancellationTokenSource.Dispose();
		}


	}

}
