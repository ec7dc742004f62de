/*
 * View model for the schedule settings page. It builds fixed choice lists: intervals, days 1–31,
 * week days and times of day in 15-minute steps. It then fills the selections from a stored
 * schedule and the server policy, and writes them back only when they differ from the stored
 * schedule. Both constructors run PopulateControls, so the lists and first-entry selections exist
 * before LoadViewModelDataAsync changes them. The parameterless constructor leaves all three
 * services null, so only the list setup works there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Mellera.Api4.Wrapper.Services;
using Mellera.OnlineBackup.Common;
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Exceptions.Server;
using Mellera.OnlineBackup.Common.Extensions;
using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.Common.Messaging;
using Mellera.OnlineBackup.Common.Messaging.Messages;

namespace Mellera.OnlineBackup.UI.ViewModels.Settings
{
    public class ScheduleViewModel : ViewModelBase, ISettingsSubViewModel, IDisposable
    {
        private IEnumerable<BackupInterval> m_IntervalList;
        private IEnumerable<int> m_MonthDayList;
        /// <summary>
        /// These start as empty lists, so bindings see a collection before PopulateControls
        /// replaces them.
        /// </summary>
        private IEnumerable<DayOfWeek> m_WeekDayList = new List<DayOfWeek>();
        private IEnumerable<DateTime> m_TimeList = new List<DateTime>();
        private BackupInterval m_SelectedInterval;
        private int m_SelectedMonthDay;
        private DayOfWeek m_SelectedWeekDay;
        private DateTime m_SelectedTime;
        private bool m_UseRealTimeBackup;
        private bool m_RealTimeBackupIsAvailible;

        private readonly IMessageBus m_MessageBus;
        private readonly IApplicationHelper m_ApplicationHelper;
        private readonly IBackupClientsService m_BackupClientService;
        private static readonly log4net.ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// A snapshot of the current selections. SaveImplementationAsync compares it with the
        /// stored schedule to decide whether anything needs saving.
        /// </summary>
        private class BackupSchedule : IBackupSchedule
        {
            public BackupInterval Interval { get; set; }
            public int MounthDay { get; set; }
            public DateTime Time { get; set; }
            public DayOfWeek WeekDay { get; set; }
            public bool UseRealTimeBackup { get; set; }

            /// <summary>
            /// Compares field by field; a null or any differing field counts as unequal and leads
            /// to a save. Time is compared as a whole DateTime, so the date part must match too,
            /// not just the time of day.
            /// </summary>
            public bool Equals(IBackupSchedule other)
            {
                if (other == null) return false;
                if (Interval != other.Interval) return false;
                if (MounthDay != other.MounthDay) return false;
                if (Time != other.Time) return false;
                if (WeekDay != other.WeekDay) return false;
                if (UseRealTimeBackup != other.UseRealTimeBackup) return false;

                return true;
            }

            /// <summary>
            /// Produces one name-and-value pair per line for the log entry written after a schedule
            /// change.
            /// </summary>
            public override string ToString()
            {
                return string.Format("BackupSchedule:\n{0}: {1}\n{2}: {3}\n{4}: {5}\n{6}: {7}\n{8}: {9}",
                    nameof(Interval), Interval,
                    nameof(MounthDay), MounthDay,
                    nameof(Time), Time,
                    nameof(WeekDay), WeekDay,
                    nameof(UseRealTimeBackup), UseRealTimeBackup);
            }
        }

        public IEnumerable<BackupInterval> IntervalList
        {
            get { return m_IntervalList; }
            set
            {
                m_IntervalList = value;
                RaisePropertyChanged(() => IntervalList);
            }
        }

        public IEnumerable<int> MounthDayList
        {
            get { return m_MonthDayList; }
            set
            {
                m_MonthDayList = value;
                RaisePropertyChanged(() => MounthDayList);
            }
        }

        public IEnumerable<DayOfWeek> WeekDayList
        {
            get { return m_WeekDayList; }
            set
            {
                m_WeekDayList = value;
                RaisePropertyChanged(() => WeekDayList);
            }
        }

        public IEnumerable<DateTime> TimeList
        {
            get { return m_TimeList; }
            set
            {
                m_TimeList = value;
                RaisePropertyChanged(() => TimeList);
            }
        }

        /// <summary>
        /// The selection setters accept any value; only LoadViewModelDataAsync checks stored values
        /// against the lists.
        /// </summary>
        public BackupInterval SelectedInterval
        {
            get { return m_SelectedInterval; }
            set
            {
                m_SelectedInterval = value;
                RaisePropertyChanged(() => SelectedInterval);
            }
        }

        public int SelectedMounthDay
        {
            get { return m_SelectedMonthDay; }
            set
            {
                m_SelectedMonthDay = value;
                RaisePropertyChanged(() => SelectedMounthDay);
            }
        }

        public DayOfWeek SelectedWeekDay
        {
            get { return m_SelectedWeekDay; }
            set
            {
                m_SelectedWeekDay = value;
                RaisePropertyChanged(() => SelectedWeekDay);
            }
        }

        public DateTime SelectedTime
        {
            get { return m_SelectedTime; }
            set
            {
                m_SelectedTime = value;
                RaisePropertyChanged(() => SelectedTime);
            }
        }

        public bool RealTimeBackupIsAvailible
        {
            get { return m_RealTimeBackupIsAvailible; }
            set
            {
                m_RealTimeBackupIsAvailible = value;
                RaisePropertyChanged(() => RealTimeBackupIsAvailible);
            }
        }

        public bool UseRealTimeBackup
        {
            get { return m_UseRealTimeBackup; }
            set
            {
                m_UseRealTimeBackup = value;
                RaisePropertyChanged(() => UseRealTimeBackup);
            }
        }


        /// <summary>
        /// The bus, helper and service stay null, and LoadDesignTimeData is empty, so this instance
        /// holds only the default lists and selections.
        /// </summary>
        public ScheduleViewModel()
        {
            PopulateControls();
            LoadDesignTimeData();
        }

        public ScheduleViewModel(IMessageBus bus, IApplicationHelper applicationHelper, IBackupClientsService backupClientsService)
        {
            m_MessageBus = bus;
            m_ApplicationHelper = applicationHelper;
            m_BackupClientService = backupClientsService;
            PopulateControls();
        }

        /// <summary>
        /// Fetches the policy first, then copies each stored value into its selection only if the
        /// matching list contains it. A value that is not in the list keeps the earlier selection.
        /// </summary>
        internal async Task LoadViewModelDataAsync(IBackupSchedule backupSchedule, CancellationToken cancellationToken)
        {
            var policy = (await m_BackupClientService.GetPolicyAsync(cancellationToken)).ToPolicy();

            RealTimeBackupIsAvailible = policy.RealTimeBackupAvailible;

            if (backupSchedule != null)
            {
                if (IntervalList.Contains(backupSchedule.Interval))
                    SelectedInterval = backupSchedule.Interval;
                if (MounthDayList.Contains(backupSchedule.MounthDay))
                    SelectedMounthDay = backupSchedule.MounthDay;
                if (WeekDayList.Contains(backupSchedule.WeekDay))
                    SelectedWeekDay = backupSchedule.WeekDay;
                // A time not in the list snaps forward to the next entry after it; for example, a
                // stored 09:07 on the list's date selects 09:15. A stored time after 23:45, or one
                // on a later date, finds no later entry, so SelectedTime stays unchanged.
                if (TimeList.Contains(backupSchedule.Time))
                    SelectedTime = backupSchedule.Time;
                else
                {
                    foreach (var t in m_TimeList.OrderBy(t => t))
                    {
                        if (backupSchedule.Time < t)
                        {
                            SelectedTime = t;
                            break;
                        }
                    }
                }

                // Real-time backup stays off when the policy disallows it, even if the stored
                // schedule has it on.
                UseRealTimeBackup = backupSchedule.UseRealTimeBackup && policy.RealTimeBackupAvailible;
            }
            else
            {
                // With no stored schedule, each selection resets to its list's first entry and
                // real-time backup is turned off.
                SelectedInterval = IntervalList.First();
                SelectedMounthDay = MounthDayList.First();
                SelectedWeekDay = WeekDayList.First();
                SelectedTime = TimeList.First();
                UseRealTimeBackup = false;
            }
        }

        /// <summary>
        /// Builds a schedule from the current selections and saves it only when Equals finds a
        /// difference from the stored one. Saving unchanged settings therefore writes, logs and
        /// publishes nothing.
        /// </summary>
        public async Task SaveImplementationAsync(CancellationToken cancellationToken)
        {
            var backupScheduleObject = await m_ApplicationHelper.GetBackupScheduleAsync(cancellationToken);

            var newBackupScheduleObject = new BackupSchedule
            {
                Interval = SelectedInterval,
                MounthDay = SelectedMounthDay,
                WeekDay = SelectedWeekDay,
                Time = SelectedTime,
                UseRealTimeBackup = UseRealTimeBackup,
            };

            if (!newBackupScheduleObject.Equals(backupScheduleObject))
            {
                await m_ApplicationHelper.SetBackupScheduleAsync(newBackupScheduleObject, cancellationToken);

                logger.Info("BackupSchedule changed to:\n" + newBackupScheduleObject.ToString());

                // The bus is null when the parameterless constructor was used or a null bus was
                // passed in.
                if (m_MessageBus != null)
                    m_MessageBus.OnBackupScheduleChanged.Publish(new EmptyMessage());
            }
        }

        private void PopulateControls()
        {
            var intervalsList = new List<BackupInterval>();
            // Every BackupInterval value is offered except RealTimeBackup, which is listed only
            // when a helper is present and in developer mode.
            foreach (BackupInterval v in Enum.GetValues(typeof(BackupInterval)))
            {
                if (v.Equals(BackupInterval.RealTimeBackup) && (m_ApplicationHelper == null || !m_ApplicationHelper.IsDeveloperMode)) continue;

                intervalsList.Add(v);
            }
            IntervalList = intervalsList;

            var monthDayList = new List<int>();
            for (var i = 1; i <= 31; i++)
                monthDayList.Add(i);
            MounthDayList = monthDayList;

            var weekDayList = new List<DayOfWeek>();
            // Enum.GetValues returns the values in numeric order, so Sunday comes first and
            // becomes the default week day.
            foreach (DayOfWeek v in Enum.GetValues(typeof(DayOfWeek)))
                weekDayList.Add(v);
            WeekDayList = weekDayList;

            var timeList = new List<DateTime>();
            // new DateTime() equals DateTime.MinValue, so the loop adds times on that first day
            // from 00:00 to 23:45 in 15-minute steps, 96 entries in all.
            var time = new DateTime();
            while (time < DateTime.MinValue.AddDays(1))
            {
                timeList.Add(time);
                time = time.AddMinutes(15);
            }
            TimeList = timeList;

            // The defaults are each list's first entry: the first offered interval, day 1, Sunday
            // and 00:00.
            SelectedInterval = IntervalList.First();
            SelectedMounthDay = MounthDayList.First();
            SelectedWeekDay = WeekDayList.First();
            SelectedTime = TimeList.First();
        }

        private void LoadDesignTimeData()
        {

        }
    }
}
