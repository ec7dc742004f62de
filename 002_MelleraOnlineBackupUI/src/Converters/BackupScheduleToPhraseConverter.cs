/*
 * Builds a readable schedule sentence from an IBackupSchedule. It picks a phrase template and an
 * interval word by the schedule's interval, then fills the template's placeholders from the
 * schedule's fields.
 */
using Mellera.OnlineBackup.BaseResources;
using Mellera.OnlineBackup.Common.Entities;
using System;
using System.Windows.Data;

namespace Mellera.OnlineBackup.UI.Converters
{
    public class BackupScheduleToPhraseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A direct cast, so a value of any other type throws InvalidCastException. Null passes
            // the cast and yields the empty string below.
            var backupSchedule = (IBackupSchedule)value;

            string phrase = string.Empty;
            if (backupSchedule != null)
            {
                string interval = string.Empty;

                switch (backupSchedule.Interval)
                {
                    case BackupInterval.Monthly:
                        phrase = PhraseHelper.BackupSchedule_Monthly;
                        interval = PhraseHelper.BackupSchedule_Interval_Monthly;
                        break;
                    case BackupInterval.Weekly:
                        phrase = PhraseHelper.BackupSchedule_Weekly;
                        interval = PhraseHelper.BackupSchedule_Interval_Weekly;
                        break;
                    case BackupInterval.Daily:
                        phrase = PhraseHelper.BackupSchedule_Daily;
                        interval = PhraseHelper.BackupSchedule_Interval_Daily;
                        break;
                    case BackupInterval.EveryOtherMinut:
                        phrase = PhraseHelper.BackupSchedule_EveryOtherMinut;
                        interval = PhraseHelper.BackupSchedule_Interval_EveryOtherMinut;
                        break;
                    default:
                        // Unlike the interval phrase converter, an unknown interval throws here
                        // instead of giving an empty string.
                        throw new ArgumentException();
                }

                // Each placeholder is swapped for its value. A placeholder that a template does
                // not contain is simply skipped, so the daily template need not mention
                // %monthday%. Time uses the "t" short-time pattern of the current thread culture,
                // not the culture argument.
                phrase = phrase.Replace("%interval%", interval).Replace("%monthday%", backupSchedule.MounthDay.ToString()).Replace("%weekday%", backupSchedule.WeekDay.ToString()).Replace("%time%", backupSchedule.Time.ToString("t"));
            }

            return phrase;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
