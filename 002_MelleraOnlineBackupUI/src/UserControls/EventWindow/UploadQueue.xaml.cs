using System.Windows.Controls;

namespace Mellera.OnlineBackup.UI.UserControls.EventWindow
{
    /// <summary>
    /// Interaction logic for UploadQueue.xaml: the files waiting to be backed up.
    /// </summary>
    public partial class UploadQueue : UserControl
    {
        public UploadQueue()
        {
            InitializeComponent();
        }
    }
}
