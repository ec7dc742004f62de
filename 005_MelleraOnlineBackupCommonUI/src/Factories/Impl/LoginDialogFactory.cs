using Mellera.OnlineBackup.CommonUI.Managers.Impl;
using Mellera.OnlineBackup.CommonUI.Views;

namespace Mellera.OnlineBackup.CommonUI.Factories.Impl
{
    /// <summary>
    /// Makes a new browser sign-in window on each call, all sharing the one login service.
    /// </summary>
    public class LoginDialogFactory : ILoginDialogFactory
    {
        private readonly ILoginService m_LoginService;

        public LoginDialogFactory(ILoginService loginService)
        {
            m_LoginService = loginService;
        }

        public LoginWithBrowser Create()
        {
            return new LoginWithBrowser(m_LoginService);
        }
    }
}
