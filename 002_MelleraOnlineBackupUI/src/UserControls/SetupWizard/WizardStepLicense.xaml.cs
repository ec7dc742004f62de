using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Mellera.OnlineBackup.UI.ViewModels.SetupWizard.Impl;

namespace Mellera.OnlineBackup.UI.UserControls.SetupWizard
{
    /// <summary>
    /// Interaction logic for WizardStepLicense.xaml
    /// </summary>
    public partial class WizardStepLicense : UserControl
    {
        /// <summary>
        /// Gets the Viewmodel of this Usercontrol, taken from its DataContext.
        /// </summary>
        private WizardStepLicenseViewModel ViewModel
        {
            // The cast throws InvalidCastException if the DataContext holds another type, and
            // yields null if no DataContext is set.
            get { return (WizardStepLicenseViewModel)this.DataContext; }
        }

        /// <summary>
        /// Initializes a new instance of this Usercontrol.
        /// </summary>
        public WizardStepLicense()
        {
            InitializeComponent();
        }
    }
}
