using System.Windows.Controls;

namespace Mellera.OnlineBackup.UI.UserControls.EventWindow
{
    /// <summary>
    /// Interaction logic for DesertedFiles.xaml: the files deleted from this computer that wait to be deleted from the backup.
    /// </summary>
    public partial class DesertedFiles : UserControl
    {
        public DesertedFiles()
        {
            InitializeComponent();
        }
    }
}
