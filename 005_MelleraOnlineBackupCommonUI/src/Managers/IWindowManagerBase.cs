using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Mellera.OnlineBackup.CommonUI.Managers
{
    /// <summary>
    /// The dialogs the main app and the restore client share.
    /// </summary>
    public interface IWindowManagerBase
    {
        void ShowErrorMessage(Window owner, Exception exception);
        void ShowErrorMessage(Window owner, string message);
        /// <summary>
        /// True when the sign-in succeeded; false when it was cancelled or failed.
        /// </summary>
        Task<bool?> ShowLoginDialog(Window owner, string username, CancellationToken cancellationToken = default(CancellationToken));
    }
}
