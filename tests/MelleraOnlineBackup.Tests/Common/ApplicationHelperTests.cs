/*
 * Checks two behaviours against freshly built contexts, each disposed at the end of its test. One
 * test uses a local database to check the stored schedule and automatic-delete choice. The other
 * uses a wizard context to check the recreate-licence view model's state after its recreate
 * attempt.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Extensions;
using Mellera.OnlineBackup.UI.ViewModels;
using MelleraOnlineBackup.Tests.MainApp.Wizards;
using Xunit;

namespace MelleraOnlineBackup.Tests.Common
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so these tests never run in
    /// parallel with other tests that share the local database collection.
    /// </summary>
    [Collection(LocalDatabase.Collection)]
    public class ApplicationHelperTests
    {
        private static readonly CancellationToken None = CancellationToken.None;

        // A6/A9: the stored schedule gives the backup job's cron expression; automatic delete
        // follows the user's choice unless the policy decides alone.
        [Fact]
        public async Task ScheduleGivesTheCronExpressionAndThePolicyCanDecideAutomaticDelete()
        {
            using var database = await LocalDatabase.CreateAsync();
            var helper = database.ApplicationHelper;
            // Time is today at 21.25 hours, that is 21:15, so the expected cron fields below read
            // second 0, minute 15, hour 21. The weekly interval is expected to give "?" for the
            // day of month despite MounthDay 1. The weekday field is expected to be 4 although
            // DayOfWeek.Wednesday has the value 3.
            await helper.SetBackupScheduleAsync(new BackupSchedule { Interval = BackupInterval.Weekly, MounthDay = 1, WeekDay = DayOfWeek.Wednesday, Time = DateTime.Today.AddHours(21.25) }, None);
            await helper.SetIsAutomaticDeleteActiveAsync(false, None);

            Assert.Equal("0 15 21 ? * 4", (await helper.GetBackupScheduleAsync(None)).GetCronExpression());
            // With the stored choice false and a policy that lets the user change automatic
            // delete, the result follows the stored false.
            Assert.False(await helper.GetIsAutomaticDeleteActiveAsync(PolicyTests.ServerPolicy("/nowhere", "/nowhere").ToPolicy(), None));
            // Built with userCanChangeDelete false, the policy overrides the stored false and the
            // result is true.
            Assert.True(await helper.GetIsAutomaticDeleteActiveAsync(PolicyTests.ServerPolicy("/nowhere", "/nowhere", userCanChangeDelete: false).ToPolicy(), None));
        }

        // A13: recreating the licence with no free licence left fails, and the view model still
        // shows the error once its work has completed.
        [Fact]
        public async Task ViewModelKeepsItsErrorWhenItsWorkCompletes()
        {
            using var core = await WizardsContext.CreateAsync();
            var recreate = core.Resolve<RecreateLicenseViewModel>();
            await recreate.LoadViewModelDataAsync(None);

            // The implementation is awaited directly, so both asserts see the view model's state
            // after its work has finished, not while it is still running.
            await recreate.RecreateLicenseImplementation(None);

            Assert.True(recreate.HasError);
            Assert.False(recreate.IsBusy);
        }

        /// <summary>
        /// A bare IBackupSchedule with settable properties, so the test can hand the helper a
        /// schedule of its own; UseRealTimeBackup keeps its default false.
        /// </summary>
        private class BackupSchedule : IBackupSchedule
        {
            public BackupInterval Interval { get; set; }
            public int MounthDay { get; set; }
            public DayOfWeek WeekDay { get; set; }
            public DateTime Time { get; set; }
            public bool UseRealTimeBackup { get; set; }
        }
    }
}
