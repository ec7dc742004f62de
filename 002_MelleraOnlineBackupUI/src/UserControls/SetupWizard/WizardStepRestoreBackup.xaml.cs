using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Mellera.OnlineBackup.UI.ViewModels.SetupWizard.Impl;

namespace Mellera.OnlineBackup.UI.UserControls.SetupWizard
{
    /// <summary>
    /// Interaction logic for WizardStepRestoreBackup.xaml
    /// </summary>
    public partial class WizardStepRestoreBackup : UserControl
    {
        /// <summary>
        /// Gets the Viewmodel of this Usercontrol, taken from its DataContext.
        /// </summary>
        private WizardStepRestoreViewModel ViewModel { get { return (WizardStepRestoreViewModel)this.DataContext; } }

        /// <summary>
        /// Initializes a new instance of this Usercontrol.
        /// </summary>
        public WizardStepRestoreBackup()
        {
            // The ViewModel getter casts the DataContext and throws if it holds another type.
            InitializeComponent();
        }
    }
}
