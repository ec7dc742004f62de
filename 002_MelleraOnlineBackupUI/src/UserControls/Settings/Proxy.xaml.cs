using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mellera.OnlineBackup.UI.ViewModels.Settings;

namespace Mellera.OnlineBackup.UI.UserControls.Settings
{
    /// <summary>
    /// Interaction logic for Proxy.xaml
    /// </summary>
    public partial class Proxy : UserControl
    {
        public ProxyViewModel ViewModel { get { return (ProxyViewModel)this.DataContext; } }
        public Window Owner { get; set; }

        public Proxy()
        {
            // The KeyUp handler, wired in XAML, passes the password to the view model.
            InitializeComponent();
        }

        /// <summary>
        /// Triggered when a key is released in the passwordbox.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void passwordBox_KeyUp(object sender, KeyEventArgs e)
        {
            ViewModel.Password = passwordBox.Password;
        }

        /// <summary>
        /// The Logger
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    }
}
