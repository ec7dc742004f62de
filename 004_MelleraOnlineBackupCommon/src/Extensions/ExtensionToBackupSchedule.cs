/*
 * Turns an IBackupSchedule into a six-field cron string (seconds, minutes, hours, day of month,
 * month, day of week). In it '*' matches every value and '?' leaves the unused day field unset.
 * Monthly, weekly and daily runs fire at the schedule's hour and minute, and any interval other
 * than the four handled throws ArgumentException.
 */
using Mellera.OnlineBackup.Common.Entities;

using System;

using log4net;

namespace Mellera.OnlineBackup.Common.Extensions
{
	public static class ExtensionToBackupSchedule
	{
		public static string GetCronExpression(this IBackupSchedule backupSchedule)
		{
			string seconds, minutes, hours, days, month, weekDay;



			if (backupSchedule.Interval == BackupInterval.Monthly)
			{
				seconds = "0";
				minutes = backupSchedule.Time.Minute.ToString();
				hours = backupSchedule.Time.Hour.ToString();
				days = backupSchedule.MounthDay.ToString();
				month = "*";
				weekDay = "?";

			}
			else if (backupSchedule.Interval == BackupInterval.Weekly)
			{
				seconds = "0";
				minutes = backupSchedule.Time.Minute.ToString();
				hours = backupSchedule.Time.Hour.ToString();
				days = "?";
				month = "*";
				// The enum's integer is shifted up by one, so a WeekDay whose value is 0 is
				// written as 1.
				weekDay = ((int)backupSchedule.WeekDay + 1).ToString();
			}
			else if (backupSchedule.Interval == BackupInterval.Daily)
			{
				seconds = "0";
				minutes = backupSchedule.Time.Minute.ToString();
				hours = backupSchedule.Time.Hour.ToString();
				days = "*";
				month = "*";
				weekDay = "?";
			}
			else if(backupSchedule.Interval == BackupInterval.EveryOtherMinut)
			{
				seconds = "0";
				minutes = "0/2";
				hours = "*";
				days = "*";
				month = "*";
				weekDay = "?";
			}
			else
			{
				throw new ArgumentException("BackupIntervall was not defined.");
			}

			// For example, Monthly at 14:30 on day 15 gives "0 30 14 15 * ?", and EveryOtherMinut
			// gives "0 0/2 * * * ?", which fires at minute 0 and then every second minute.
			return string.Format("{0} {1} {2} {3} {4} {5}", seconds, minutes, hours, days, month, weekDay);
		}


	}
}
