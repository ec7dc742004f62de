/*
 * Binds the proxy tab: three radio-button properties map onto one mode value, with server, port
 * and credentials beside it. Loading copies the stored setting into the properties when one
 * exists; saving builds a fresh setting from all of them, stores it through the application helper
 * and then passes it to ProxyHelper.
 */
using System.Threading;
using System.Threading.Tasks;
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Helpers;
using Mellera.OnlineBackup.Common.Interfaces;

namespace Mellera.OnlineBackup.UI.ViewModels.Settings
{
    /// <summary>
    /// Proxy tab: no proxy, the system's proxy or a given server, optionally with credentials. Saving
    /// stores the setting and applies it to this process at once.
    /// </summary>
    public class ProxyViewModel : ViewModelBase, ISettingsSubViewModel
    {
        private readonly IApplicationHelper m_ApplicationHelper;

        private ProxySettingMode m_ProxySettingMode;
        private string m_Server;
        private int m_ServerPort;
        private bool m_ProxyRequiresAuth;
        private string m_Username;
        private string m_Password;

        public ProxyViewModel(IApplicationHelper applicationHelper)
        {
            m_ApplicationHelper = applicationHelper;
        }

        public ProxySettingMode ProxySettingMode
        {
            get { return m_ProxySettingMode; }
            set
            {
                m_ProxySettingMode = value;
                RaisePropertyChanged(() => ProxySettingMode);
                // The three radio-button properties derive from the mode, so each change of mode
                // notifies all of them to keep the buttons in step.
                RaisePropertyChanged(() => IsNoProxy);
                RaisePropertyChanged(() => IsAutoDetect);
                RaisePropertyChanged(() => IsManual);
            }
        }

        /// <summary>
        /// One property per radio button; setting one to true selects its mode.
        /// </summary>
        public bool IsNoProxy
        {
            get { return ProxySettingMode == ProxySettingMode.NoProxy; }
            // False is ignored: when a radio button is cleared because another was picked, the
            // other button's true already sets the mode.
            set { if (value) ProxySettingMode = ProxySettingMode.NoProxy; }
        }

        public bool IsAutoDetect
        {
            get { return ProxySettingMode == ProxySettingMode.AutoDetect; }
            set { if (value) ProxySettingMode = ProxySettingMode.AutoDetect; }
        }

        public bool IsManual
        {
            get { return ProxySettingMode == ProxySettingMode.Manual; }
            set { if (value) ProxySettingMode = ProxySettingMode.Manual; }
        }

        public string Server
        {
            get { return m_Server; }
            set
            {
                m_Server = value;
                RaisePropertyChanged(() => Server);
            }
        }

        public int ServerPort
        {
            get { return m_ServerPort; }
            set
            {
                m_ServerPort = value;
                RaisePropertyChanged(() => ServerPort);
            }
        }

        public bool ProxyRequiresAuth
        {
            get { return m_ProxyRequiresAuth; }
            set
            {
                m_ProxyRequiresAuth = value;
                RaisePropertyChanged(() => ProxyRequiresAuth);
            }
        }

        public string Username
        {
            get { return m_Username; }
            set
            {
                m_Username = value;
                RaisePropertyChanged(() => Username);
            }
        }

        /// <summary>
        /// Set by the view from its password box, which cannot be bound.
        /// </summary>
        public string Password
        {
            get { return m_Password; }
            // Raises no change notification, unlike the other properties.
            set { m_Password = value; }
        }

        internal async Task LoadViewModelDataAsync(CancellationToken cancellationToken)
        {
            var proxySetting = await m_ApplicationHelper.GetProxySettingsAsync(cancellationToken);
            // With no stored setting every property keeps its initial value.
            if (proxySetting != null)
            {
                ProxySettingMode = proxySetting.ProxySettingMode;
                Server = proxySetting.Server;
                ServerPort = proxySetting.ServerPort;
                ProxyRequiresAuth = proxySetting.ProxyRequiresAuth;
                Username = proxySetting.Username;
                Password = proxySetting.Password;
            }
        }

        public async Task SaveImplementationAsync(CancellationToken cancellationToken = default)
        {
            // Nothing is compared with the stored setting; every field is written on each save
            // whatever the mode, so a server typed under manual mode is kept after switching to
            // another mode.
            var proxySetting = new ProxySetting
            {
                ProxySettingMode = ProxySettingMode,
                Server = Server,
                ServerPort = ServerPort,
                ProxyRequiresAuth = ProxyRequiresAuth,
                Username = Username,
                Password = Password
            };

            await m_ApplicationHelper.SetProxySettingsAsync(proxySetting, cancellationToken);
            // Runs only after the store call returns, so a failed store throws before the setting
            // is applied.
            ProxyHelper.ApplySettings(proxySetting);
        }

        /// <summary>
        /// Private carrier that lets the view model hand its values to the helper and ProxyHelper
        /// as an IProxySetting.
        /// </summary>
        private class ProxySetting : IProxySetting
        {
            public ProxySettingMode ProxySettingMode { get; set; }
            public string Server { get; set; }
            public int ServerPort { get; set; }
            public bool ProxyRequiresAuth { get; set; }
            public string Username { get; set; }
            public string Password { get; set; }
        }
    }
}
