using System.Windows.Controls;

namespace Mellera.OnlineBackup.UI.UserControls.EventWindow
{
    /// <summary>
    /// Interaction logic for UploadHistory.xaml: the recently transferred files.
    /// </summary>
    public partial class UploadHistory : UserControl
    {
        public UploadHistory()
        {
            InitializeComponent();
        }
    }
}
