using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Extensions;
using Xunit;

namespace MelleraOnlineBackup.Tests.Common
{
    [Collection(LocalDatabase.Collection)]
    public class ApplicationHelperTests
    {
        private static readonly CancellationToken None = CancellationToken.None;

        // A3/A15: what the setup wizard and the settings save is what the jobs read back.
        [Fact]
        public async Task KeepsWhatTheJobsReadBack()
        {
            using var database = await LocalDatabase.CreateAsync();
            var helper = database.ApplicationHelper;
            var licenseId = Guid.NewGuid();
            var accountId = Guid.NewGuid();

            await helper.SetBackupSetAsync(new BackupSet
            {
                Name = "PC",
                LicenseId = licenseId,
                IncludedPaths = new[] { new BackupSetItem("/home/anna", true, BackupSetItemType.Included) },
                ExcludedPaths = new[] { new BackupSetItem("/home/anna/tmp", true, BackupSetItemType.Excluded) }
            }, None);
            await helper.SetBackupScheduleAsync(new BackupSchedule { Interval = BackupInterval.Weekly, MounthDay = 1, WeekDay = DayOfWeek.Wednesday, Time = DateTime.Today.AddHours(21.25) }, None);
            await helper.SetIsAutomaticDeleteActiveAsync(false, None);
            await helper.SetSelectedAutomaticDeleteSettingAsync(60, None);
            await helper.SetUploadLimitAsync(500, None);
            await helper.SetDownloadLimitAsync(300, None);
            await helper.SetHostnameAsync("file:///srv/backup/", None);
            await helper.SetAccountIdAsync(accountId, None);

            var backupSet = await helper.GetBackupSetAsync(None);
            Assert.Equal(("PC", licenseId), (backupSet.Name, backupSet.LicenseId));
            Assert.Equal("/home/anna", Assert.Single(backupSet.IncludedPaths).Path);
            Assert.Equal("/home/anna/tmp", Assert.Single(backupSet.ExcludedPaths).Path);
            Assert.Equal("0 15 21 ? * 4", (await helper.GetBackupScheduleAsync(None)).GetCronExpression());
            var policy = PolicyTests.ServerPolicy("/nowhere", "/nowhere").ToPolicy();
            Assert.False(await helper.GetIsAutomaticDeleteActiveAsync(policy, None));
            Assert.Equal(60, await helper.GetSelectedAutomaticDeleteSettingAsync(policy, None));
            Assert.Equal((500, 300), (await helper.GetUploadLimitAsync(None), await helper.GetDownloadLimitAsync(None)));
            Assert.Equal("file:///srv/backup/", await helper.GetHostnameAsync(None));
            Assert.Equal(accountId, await helper.GetAccountIdAsync(None));

            // A policy that does not let the user choose decides alone.
            Assert.True(await helper.GetIsAutomaticDeleteActiveAsync(PolicyTests.ServerPolicy("/nowhere", "/nowhere", userCanChangeDelete: false).ToPolicy(), None));
        }

        private class BackupSet : IBackupSet
        {
            public int Id => 0;
            public Guid LicenseId { get; set; }
            public string Name { get; set; }
            public IEnumerable<IBackupSetItem> IncludedPaths { get; set; }
            public IEnumerable<IBackupSetItem> ExcludedPaths { get; set; }
            public LastStatus LastStatus => LastStatus.Unknown;
            public DateTime LastScan => DateTime.MinValue;
        }

        private record BackupSetItem(string Path, bool IsDirectory, BackupSetItemType Type) : IBackupSetItem;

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
