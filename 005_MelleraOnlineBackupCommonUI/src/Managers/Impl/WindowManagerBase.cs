using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using log4net;
using Mellera.OnlineBackup.BaseResources;
using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.CommonUI.Services.Exceptions;

namespace Mellera.OnlineBackup.CommonUI.Managers.Impl
{
    /// <summary>
    /// Error messages and the sign-in dialog, shared by the main app's and the restore client's
    /// window managers.
    /// </summary>
    public abstract class WindowManagerBase : IWindowManagerBase
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected readonly IApplicationHelper m_ApplicationHelper;
        private readonly ILoginDialogFactory m_LoginDialogFactory;

        protected WindowManagerBase(IApplicationHelper applicationHelper, ILoginDialogFactory loginDialogFactory)
        {
            m_ApplicationHelper = applicationHelper;
            m_LoginDialogFactory = loginDialogFactory;
        }

        public void ShowErrorMessage(Window owner, Exception exception)
        {
            logger.Error(exception);
            ShowErrorMessage(owner, exception.Message);
        }

        public void ShowErrorMessage(Window owner, string message)
        {
            // MessageBox.Show throws on a null owner, so an ownerless message uses the plain
            // overload.
            if (owner != null)
            {
                MessageBox.Show(owner, message, PhraseHelper.ErrorMsg_Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                MessageBox.Show(message, PhraseHelper.ErrorMsg_Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public async Task<bool?> ShowLoginDialog(Window owner, string username, CancellationToken cancellationToken = default(CancellationToken))
        {
            var dialog = m_LoginDialogFactory.Create();
            dialog.Owner = owner;
            dialog.Username = username;

            using (cancellationToken.Register(dialog.Close, true))
            {
                dialog.ShowDialog();
            }

            // Result is completed when the window closes, so it is already set here.
            bool result = await dialog.Result;
            // The window closes with false when another account signed in; only then is it
            // told apart from a plain cancel.
            if (dialog.Error is LoggedInToOtherAccountException)
            {
                ShowErrorMessage(owner, PhraseHelper.ErrorMsg_General_GeneralError_LoggedInToOtherAccountMessage);
            }

            return result;
        }
    }
}
