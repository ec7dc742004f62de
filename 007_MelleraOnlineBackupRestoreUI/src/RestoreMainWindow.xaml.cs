/*
 * Code-behind for the restore main window, which links a view model held in DataContext to window
 * events, confirmation dialogs and error handling. The full constructor stores the services,
 * starts a dispatcher fiber and subscribes to the view model's error event. That handler sorts
 * exceptions into three groups: sign-in failures get a login dialog and then a resume,
 * incompatible-version and connection or timeout failures get no action here, and all others get
 * an error message. Loading asks the view model for its data, while closing and the buttons
 * confirm with the user before stopping or cancelling the restore and exiting.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Threading;

using log4net;
using Retlang.Fibers;

using Mellera.Api4.Wrapper.Exceptions;
using Mellera.OnlineBackup.Common.Exceptions;
using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.Common.Messaging;
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.RestoreUI.ViewModels;
using Mellera.OnlineBackup.RestoreUI.Managers;
using Mellera.OnlineBackup.BaseResources;

namespace Mellera.OnlineBackup.RestoreUI
{
    public partial class RestoreMainWindow : Window
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Casts DataContext on each read, so it only works once the constructor has set a
        /// RestoreMainWindowViewModel.
        /// </summary>
        private RestoreMainWindowViewModel ViewModel
        {
            get { return (RestoreMainWindowViewModel)DataContext; }
        }

        private readonly IApplicationHelper m_ApplicationHelper;
        private readonly IFiber m_Fiber;
        private readonly IMessageBus m_MessageBus;
        private readonly IRestoreQueueDao m_RestoreQueueDao;
        private readonly IWindowManager m_WindowManager;

        public RestoreMainWindow()
        {
            InitializeComponent();
            // Raises the default tooltip show time for every DependencyObject to Int32.MaxValue
            // milliseconds, so tooltips stay open until the pointer leaves.
            ToolTipService.ShowDurationProperty.OverrideMetadata(typeof(DependencyObject), new FrameworkPropertyMetadata(Int32.MaxValue));
            // WPF formats bound dates and numbers as en-US unless Language is set; this makes them
            // follow the user's current culture.
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }

        /// <summary>
        /// Chains to the parameterless constructor, so InitializeComponent and the tooltip and
        /// language setup run before any field is set.
        /// </summary>
        public RestoreMainWindow(RestoreMainWindowViewModel restoreMainWindowViewModel, IMessageBus bus, IApplicationHelper applicationHelper, IRestoreQueueDao restoreQueueDao, IWindowManager windowManager)
            : this()
        {
            DataContext = restoreMainWindowViewModel;
            m_MessageBus = bus;
            m_ApplicationHelper = applicationHelper;
            m_RestoreQueueDao = restoreQueueDao;
            m_WindowManager = windowManager;
            m_Fiber = new DispatcherFiber(Application.Current.Dispatcher);
            m_Fiber.Start();

            // Must come after DataContext is assigned, because ViewModel reads DataContext and the
            // subscription would otherwise fail.
            AttachEvents();
        }

        private void AttachEvents()
        {
            ViewModel.ViewModelError += ViewModel_ViewModelError;
        }

        private void DetachEvents()
        {
            // Removes the handler that AttachEvents added.
            ViewModel.ViewModelError -= ViewModel_ViewModelError;
        }

        private async void ViewModel_ViewModelError(object sender, ViewModelErrorEventArgs e)
        {
            RestoreManagerException restoreManagerException = e.ViewModelException as RestoreManagerException;
            ApiException apiException = e.ViewModelException as ApiException;

            // Three restore-manager statuses and three API statuses count as sign-in failures.
            if ((restoreManagerException != null && restoreManagerException.StatusCode == RestoreManagerExceptionStatusCode.AccessDenied) ||
                (restoreManagerException != null && restoreManagerException.StatusCode == RestoreManagerExceptionStatusCode.ExpiredAccessToken) ||
                (restoreManagerException != null && restoreManagerException.StatusCode == RestoreManagerExceptionStatusCode.Unauthorized) ||
                (apiException != null && apiException.StatusCode == StatusCode.Unauthorized) ||
                (apiException != null && apiException.StatusCode == StatusCode.Forbidden) ||
                (apiException != null && apiException.StatusCode == StatusCode.AuthenticationError))
            {
                try
                {
                    string username = await m_ApplicationHelper.GetUsernameAsync();
                    bool? dialogResult = await m_WindowManager.ShowLoginDialog(this, username);

                    // ShowLoginDialog returns a nullable bool; false or null leaves the current
                    // state as it is.
                    if (dialogResult == true)
                    {
                        await ViewModel.CurrentState.OnResume();
                    }
                }
                catch (Exception ex)
                {
                    // Reached if the username lookup, the dialog or the resume throws; the message
                    // box shows the original view-model exception rather than ex.
                    Logger.Error("Could not show login window.", ex);
                    m_WindowManager.ShowErrorMessage(this, e.ViewModelException);
                }
            }
            else if (restoreManagerException != null && restoreManagerException.StatusCode == RestoreManagerExceptionStatusCode.IncompatibleVersion)
            {
            }
            else if ((restoreManagerException != null && restoreManagerException.StatusCode == RestoreManagerExceptionStatusCode.ConnectionFailed)
                     || (apiException != null && apiException.StatusCode == StatusCode.ConnectionError)
                     || (restoreManagerException != null && restoreManagerException.StatusCode == RestoreManagerExceptionStatusCode.Timeout)
                     || (apiException != null && apiException.StatusCode == StatusCode.RequestTimeout))
            {
            }
            else
            {
                // Any exception outside the groups above, including one that is neither type, is
                // shown to the user.
                m_WindowManager.ShowErrorMessage(this, e.ViewModelException);
            }
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passes CancellationToken.None, so nothing here can cancel the initial load.
                await ViewModel.LoadViewModelDataAsync(CancellationToken.None);
            }
            catch (Exception)
            {
                // An exception rethrown from an async void handler is raised on the dispatcher's
                // context rather than to a caller.
                throw;
            }
        }

        private async void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // During an application shutdown the confirmation is skipped and the window goes
            // straight to App.ExitApplication.
            if (!App.IsApplicationShuttingDown)
            {
                MessageBoxResult result = MessageBox.Show(this, PhraseHelper.RestoreMainWindow_ExitDialog_Message, PhraseHelper.RestoreMainWindow_ExitDialog_Header, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);

                // Cancelling the event keeps the window open: on Cancel for good, on OK until the
                // restore manager has put the item it was on back in the queue.
                e.Cancel = true;
                if (result != MessageBoxResult.OK)
                {
                    return;
                }

                // The Closing event has returned to WPF at this await, which is why e.Cancel had
                // to be set beforehand; exiting happens only once the view model is idle.
                await ViewModel.StopAndWaitUntilIdleAsync();
            }

            App.ExitApplication();
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            // Exits through the view model without any confirmation dialog in this window.
            ViewModel.ExitApplicationImplementation();
        }

        private async void AbortRestoreButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show(this, PhraseHelper.RestoreMainWindow_AbortAndExitDialog_Message, PhraseHelper.RestoreMainWindow_AbortAndExitDialog_Header, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
            if (result == MessageBoxResult.OK)
            {
                // Awaited, so the exit below starts only after the cancellation has completed.
                await ViewModel.CancelRestoreImplementation(CancellationToken.None);
                ViewModel.ExitApplicationImplementation();
            }
        }
    }
}
