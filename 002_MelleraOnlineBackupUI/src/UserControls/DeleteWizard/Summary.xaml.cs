using System.Windows.Controls;

namespace Mellera.OnlineBackup.UI.UserControls.DeleteWizard
{
    /// <summary>
    /// Interaction logic for Summary.xaml: the totals of the ticked files and the progress while they are deleted.
    /// </summary>
    public partial class Summary : UserControl
    {
        public Summary()
        {
            InitializeComponent();
        }
    }
}
