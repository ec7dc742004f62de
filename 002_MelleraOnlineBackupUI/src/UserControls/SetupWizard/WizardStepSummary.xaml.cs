using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Mellera.OnlineBackup.UI.ViewModels.SetupWizard.Impl;

namespace Mellera.OnlineBackup.UI.UserControls.SetupWizard
{
    /// <summary>
    /// Interaction logic for WizardStepSummary.xaml
    /// </summary>
    public partial class WizardStepSummary : UserControl
    {
        /// <summary>
        /// Gets the Viewmodel of this Usercontrol, taken from its DataContext.
        /// </summary>
        private WizardStepSummaryViewModel ViewModel
        {
            // The cast throws InvalidCastException if the DataContext holds another type, and
            // yields null if no DataContext is set.
            get { return (WizardStepSummaryViewModel)this.DataContext; }
        }

        /// <summary>
        /// Initializes a new instance of this Usercontrol.
        /// </summary>
        public WizardStepSummary()
        {
            InitializeComponent();
        }
    }
}
