/*
 * Declares the BackupInterval enum and a read-only backup schedule made of an interval, a month
 * day, a weekday, a time and a real-time flag.
 */
using System;

namespace Mellera.OnlineBackup.Common.Entities
{
    /// <summary>
    /// Members have implicit values 0 to 4 in declared order, so inserting or reordering members
    /// changes their numeric values.
    /// </summary>
    public enum BackupInterval
    {
        Monthly,
        Weekly,
        Daily,
        EveryOtherMinut,
        RealTimeBackup
    }

    public interface IBackupSchedule
    {
        #region Properties

        BackupInterval Interval { get; }

        int MounthDay { get; }

        DayOfWeek WeekDay { get; }

        DateTime Time { get; }

        bool UseRealTimeBackup { get; }

        #endregion
    }
}
