/*
 * Picks the tray icon Uri that matches the current main view-model state object, checking the
 * state's type.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Mellera.OnlineBackup.UI.ViewModels.MainViewModelStates;
using Mellera.OnlineBackup.BaseResources;

namespace Mellera.OnlineBackup.UI.Converters
{
    public class StateToIconSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Uri icon = null;

            // The checks run in order and the first match wins. Because IdleWithError is tested
            // before Idle, a value that is both gets the error-idle icon. Uploading and Scanning
            // share the backing-up icon.
            if (value is Uploading)
            {
                icon = IconHelper.SystrayIconUri_BackingUp;
            }
            else if (value is Offline)
            {
                icon = IconHelper.SystrayIconUri_Offline;
            }
            else if (value is Paused)
            {
                icon = IconHelper.SystrayIconUri_Paused;
            }
            else if (value is IdleWithError)
            {
                icon = IconHelper.SystrayIconUri_IdleWithError;
            }
            else if (value is Idle)
            {
                icon = IconHelper.SystrayIconUri_Ready;
            }
            else if (value is Scanning)
            {
                icon = IconHelper.SystrayIconUri_BackingUp;
            }
            else if (value is Starting)
            {
                // Starting reuses the ready icon, the same one as Idle.
                icon = IconHelper.SystrayIconUri_Ready;
            }
            else if (value is Error)
            {
                icon = IconHelper.SystrayIconUri_Error;
            }
            else
            {
                // Any other value, including null and states such as TrialEnded that are not
                // listed above, falls back to the offline icon.
                icon = IconHelper.SystrayIconUri_Offline;
            }

            return icon;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
