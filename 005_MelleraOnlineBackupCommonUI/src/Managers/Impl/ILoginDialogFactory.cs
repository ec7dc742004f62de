using Mellera.OnlineBackup.CommonUI.Views;

namespace Mellera.OnlineBackup.CommonUI.Managers.Impl
{
    /// <summary>
    /// Creates the sign-in window that WindowManagerBase.ShowLoginDialog shows.
    /// </summary>
    public interface ILoginDialogFactory
    {
        LoginWithBrowser Create();
    }
}
