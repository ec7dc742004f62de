/*
 * Maps the main view-model state object to its status phrase from PhraseHelper. It tests the
 * value's type in a fixed order and returns the phrase of the first type that matches.
 */
using Mellera.OnlineBackup.BaseResources;
using Mellera.OnlineBackup.Common.Essential;
using Mellera.OnlineBackup.UI.ViewModels;
using System;
using System.Windows.Data;
using System.Windows.Threading;

namespace Mellera.OnlineBackup.UI.Converters
{
    public class StateToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string status = string.Empty;

            // The first matching branch wins. Order therefore matters for a value that matches
            // several types, for example IdleWithError, which is checked before Idle.
            if (value is ViewModels.MainViewModelStates.Starting)
            {
                status = PhraseHelper.ApplicationState_Starting;
            }
            else if (value is ViewModels.MainViewModelStates.Scanning)
            {
                status = PhraseHelper.ApplicationState_Scanning;
            }
            else if (value is ViewModels.MainViewModelStates.Uploading)
            {
                status = PhraseHelper.ApplicationState_BackingUp;
            }
            else if (value is ViewModels.MainViewModelStates.IdleWithError)
            {
                status = PhraseHelper.ApplicationState_IdleWithError;
            }
            else if (value is ViewModels.MainViewModelStates.Idle)
            {
                status = PhraseHelper.ApplicationState_Ready;
            }
            else if (value is ViewModels.MainViewModelStates.Offline)
            {
                status = PhraseHelper.ApplicationState_Offline;
            }
            else if (value is ViewModels.MainViewModelStates.Paused)
            {
                status = PhraseHelper.ApplicationState_Paused;
            }
            else if (value is ViewModels.MainViewModelStates.TrialEnded)
            {
                // TrialEnded and InsufficientStorage get their own phrases here, while the icon
                // converter sends them to its fallback.
                status = PhraseHelper.ApplicationState_TrialEnded;
            }
            else if (value is ViewModels.MainViewModelStates.InsufficientStorage)
            {
                status = PhraseHelper.ApplicationState_InsufficientStorage;
            }
            else if (value is ViewModels.MainViewModelStates.Error)
            {
                // Error is tested last, so a value that also matches an earlier type shows that
                // earlier phrase.
                status = PhraseHelper.ApplicationState_Error;
            }

            // Null and unlisted types leave the status empty.
            return status;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
