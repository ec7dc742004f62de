/*
 * Copies the listener and redirect addresses from the injected configuration helper into a new
 * LoginConfiguration on each Create call, so every caller gets its own object.
 */
using Mellera.OnlineBackup.Common.Interfaces;

namespace Mellera.OnlineBackup.CommonUI.Factories.Impl
{
    /// <summary>
    /// Takes the listener and redirect addresses from the branding configuration.
    /// </summary>
    public class LoginConfigurationFactory : ILoginConfigurationFactory
    {
        private readonly IConfigurationHelper m_ConfigurationHelper;

        public LoginConfigurationFactory(IConfigurationHelper configurationHelper)
        {
            m_ConfigurationHelper = configurationHelper;
        }

        public ILoginConfiguration Create()
        {
            // The helper is read at call time, not in the constructor, so each call sees the
            // helper's current values.
            return new LoginConfiguration
            {
                ListenerUrl = m_ConfigurationHelper.ListenerUrl,
                RedirectUri = m_ConfigurationHelper.RedirectUri
            };
        }
    }
}
