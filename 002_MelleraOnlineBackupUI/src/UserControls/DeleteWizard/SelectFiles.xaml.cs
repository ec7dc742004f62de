using System.Windows.Controls;

namespace Mellera.OnlineBackup.UI.UserControls.DeleteWizard
{
    /// <summary>
    /// Interaction logic for SelectFiles.xaml: the deserted files on the server, to tick the ones to delete.
    /// </summary>
    public partial class SelectFiles : UserControl
    {
        public SelectFiles()
        {
            InitializeComponent();
        }
    }
}
