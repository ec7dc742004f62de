/*
 * Dialog that runs the browser login when Continue is clicked and reports the outcome through
 * Result, a task completed with the login result when the window closes. A successful login closes
 * the window, and so does a login into another account, whose exception is kept in Error. Other
 * failures are kept in Error too, but the dialog stays open so the user can retry or cancel. An
 * aborted listener is only logged and also leaves the dialog open.
 */
using System;
using System.Windows;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using log4net;
using Mellera.OnlineBackup.CommonUI.Services.Exceptions;

namespace Mellera.OnlineBackup.CommonUI.Views
{
    /// <summary>
    /// Interaction logic for LoginWithBrowser.xaml
    /// </summary>
    public partial class LoginWithBrowser : Window
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Private fields
        private readonly ILoginService _loginService;
        private bool _loginResult;

        public string Username { get; set; }

        /// <summary>
        /// Completed from the Closing handler, so Result stays pending until the window starts to
        /// close.
        /// </summary>
        private readonly TaskCompletionSource<bool> _resultTaskCompletionSource = new TaskCompletionSource<bool>();
        public Task<bool> Result => _resultTaskCompletionSource.Task;

        public Exception Error { get; private set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Chains to the parameterless constructor so InitializeComponent and the Closing
        /// subscription run first.
        /// </summary>
        public LoginWithBrowser(ILoginService loginService)
            : this()
        {
            _loginService = loginService;
        }

        public LoginWithBrowser()
        {
            InitializeComponent();

            Closing += LoginWithBrowser_Closing;
        }
        #endregion

        #region UI Events
        private async void Continue_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // No cancellation token is passed, so the login waits for the browser redirect
                // until another attempt stops the listener.
                await _loginService.Login(Username, default(CancellationToken));

                _loginResult = true;
                Close();
            }
            catch (HttpListenerAbortedException ha)
            {
                logger.Error(ha);
            }
            catch (LoggedInToOtherAccountException lioa)
            {
                // Result will report false, and the caller can read Error to learn that a
                // different account signed in.
                _loginResult = false;
                Error = lioa;
                logger.Error(lioa);
                Close();
            }
            catch (Exception ex)
            {
                _loginResult = false;
                Error = ex;
                logger.Error(ex);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                Error = ex;
                logger.Error(ex);
            }
        }

        private void LoginWithBrowser_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // SetResult throws if Closing is raised a second time; the catch logs that instead
                // of letting it escape the handler.
                _resultTaskCompletionSource.SetResult(_loginResult);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        #endregion
    }
}
