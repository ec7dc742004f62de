using System.Windows.Controls;

namespace Mellera.OnlineBackup.UI.UserControls.EventWindow
{
    /// <summary>
    /// Interaction logic for Unuploaded.xaml: the files that could not be backed up.
    /// </summary>
    public partial class Unuploaded : UserControl
    {
        public Unuploaded()
        {
            InitializeComponent();
        }
    }
}
