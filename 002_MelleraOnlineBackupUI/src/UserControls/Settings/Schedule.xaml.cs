/*
 * Code-behind of the schedule settings tab, exposing its data context as a typed view model and an
 * owner window set by the caller.
 */
using System.Windows;
using System.Windows.Controls;
using Mellera.OnlineBackup.UI.ViewModels.Settings;

namespace Mellera.OnlineBackup.UI.UserControls.Settings
{
    /// <summary>
    /// Interaction logic for Schedule.xaml
    /// </summary>
    public partial class Schedule : UserControl
    {
        /// <summary>
        /// The cast throws when DataContext holds another type; null passes as null.
        /// </summary>
        public ScheduleViewModel ViewModel { get { return (ScheduleViewModel)this.DataContext; } }
        public Window Owner { get; set; }

        public Schedule()
        {
            InitializeComponent();
        }
    }
}
