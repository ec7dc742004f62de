/*
 * Turns a BackupInterval value into its display phrase from PhraseHelper for a WPF binding that
 * runs only from source to target.
 */
using System;
using System.Windows.Data;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.BaseResources;
using Mellera.OnlineBackup.UI.ViewModels;

namespace Mellera.OnlineBackup.UI.Converters
{
    public class BackupIntervalToPhraseConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Stays empty when the cast fails, since the exception is swallowed. This happens for
            // null or for a value of another type. It also stays empty for an interval that
            // matches none of the four cases below.
            string phrase = string.Empty;
            try
            {
                switch ((BackupInterval)value)
                {
                    case BackupInterval.Monthly:
                        phrase = PhraseHelper.BackupInterval_Monthly;
                        break;
                    case BackupInterval.Weekly:
                        phrase = PhraseHelper.BackupInterval_Weekly;
                        break;
                    case BackupInterval.Daily:
                        phrase = PhraseHelper.BackupInterval_Daily;
                        break;
                    case BackupInterval.EveryOtherMinut:
                        phrase = PhraseHelper.BackupInterval_EveryOtherMinut;
                        break;
                }
            }
            catch (Exception)
            {
            }

            return phrase;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Because this throws, any binding that uses this converter can only push values from
            // source to target.
            throw new NotImplementedException();
        }
    }
}
