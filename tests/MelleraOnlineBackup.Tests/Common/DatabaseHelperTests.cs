/*
 * Checks that the database helper builds a fresh database with every table and the current
 * version, and that it upgrades a database seeded with pre-3.0 rows by renaming and dropping
 * settings, rewriting the schedule, clearing the upload queue and resetting the last scan. It also
 * checks that transfer history times read back unchanged after a culture switch. Each test builds
 * its own LocalDatabase in the shared static container.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Helpers;
using Xunit;

namespace MelleraOnlineBackup.Tests.Common
{
    /// <summary>
    /// Joins the LocalDatabase collection, which runs without parallelism, because each test swaps
    /// the data folder and the static container.
    /// </summary>
    [Collection(LocalDatabase.Collection)]
    public class DatabaseHelperTests
    {
        // A1: the first start makes every DAO's table and stores the application version.
        [Fact]
        public async Task NewDatabaseGetsEveryTableAndTheVersion()
        {
            using var database = await LocalDatabase.CreateAsync();

            // group_concat returns every table name as one comma-separated scalar, so a single
            // query gives the whole list, and Split turns it back into names for Contains.
            var tables = ((string)database.Sql("SELECT group_concat(name) FROM sqlite_master WHERE type=@p0", "table")).Split(',');
            foreach (var table in new[] { "AppSettings", "BackupSet", "BackupSetItem", "BlackList", "DesertedFileList", "RestoreQueue", "TransferHistory", "ResumableUpload", "UploadQueue" })
            {
                Assert.Contains(table, tables);
            }
            // A fresh database records the running application's version without any upgrade step.
            Assert.Equal(ApplicationHelper.GetCurrentVersion(), await database.ApplicationHelper.GetDatabaseVersionAsync(CancellationToken.None));
        }

        // A1: a database from before 3.0 runs the 3.0, 3.0.1 and 3.2 steps.
        [Fact]
        public async Task OldDatabaseRunsTheUpgradeSteps()
        {
            // Built with the constructor rather than CreateAsync, so no upgrade has run yet; each
            // DAO registered as IDaoBase makes its table so the old rows below can be inserted.
            using var database = new LocalDatabase();
            foreach (var dao in database.Container.ResolveAll<IDaoBase>())
            {
                await dao.ValidateTableAsync();
            }
            // The version row of 2.9 is what makes UpdateDatabaseAsync run the later steps, and
            // the old key names are what those steps are expected to rename or drop.
            foreach (var (id, value) in new[] { ("DatabaseVersion", "2.9"), ("Main_Username", "anna"), ("Main_Password", "secret"), ("Main_Hostname", "h"),
                                                ("Restore_Username", "r"), ("AllowQuickLogin", "True"), ("BackupScheduleTime", "22.30") })
            {
                database.Sql("INSERT INTO AppSettings (Id, Value) VALUES (@p0, @p1)", id, value);
            }
            // @p2 binds the same value to Created and Modified; LastScan is set so its reset can
            // be seen afterwards.
            database.Sql("INSERT INTO BackupSet (Name, LicenseId, Created, Modified, LastStatus, LastScan) VALUES (@p0, @p1, @p2, @p2, @p3, @p4)",
                "PC", new byte[] { 0 }, "2020-01-01 00:00:00", "Ok", "2020-05-01 10:00:00");
            database.Sql("INSERT INTO UploadQueue (Path, Size, IsDirectory, ModifyDate, IsFailed) VALUES (@p0, @p1, @p2, @p3, @p4)", "/a", 1, false, "2020-01-01 00:00:00", false);

            await database.UpdateDatabaseAsync();

            const string setting = "SELECT Value FROM AppSettings WHERE Id=@p0";
            // The old main user name and password survive under the keys Username and TmpPassword.
            Assert.Equal("anna", database.Sql(setting, "Username"));
            Assert.Equal("secret", database.Sql(setting, "TmpPassword"));
            // SQLite returns COUNT(*) as a long, hence 0L: every listed old key is gone.
            Assert.Equal(0L, database.Sql("SELECT COUNT(*) FROM AppSettings WHERE Id IN (@p0, @p1, @p2, @p3, @p4)", "Main_Username", "Main_Password", "Main_Hostname", "Restore_Username", "AllowQuickLogin"));
            // The text 22.30 becomes today at 22:30 in the invariant format, since AddHours(22.5)
            // is 22 hours 30 minutes, so the expected value depends on the day the test runs.
            Assert.Equal(DateTime.Today.AddHours(22.5).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), database.Sql(setting, "BackupScheduleTime"));
            Assert.Equal(0L, database.Sql("SELECT COUNT(*) FROM UploadQueue"));
            // LastScan now holds the text of DateTime.MinValue in the stored format.
            Assert.Equal("0001-01-01 00:00:00", database.Sql("SELECT LastScan FROM BackupSet"));
            Assert.Equal(ApplicationHelper.GetCurrentVersion(), await database.ApplicationHelper.GetDatabaseVersionAsync(CancellationToken.None));
        }

        // The transfer history reads its times back as stored, whatever the user's culture.
        [Fact]
        public async Task HistoryReadsItsTimesBackInAnyCulture()
        {
            using var database = await LocalDatabase.CreateAsync();
            var history = database.Container.Resolve<ITransferHistoryDao>();
            var time = new DateTime(2024, 5, 1, 10, 30, 0, DateTimeKind.Utc);
            // The item is saved under the runner's own culture, before the switch.
            await history.SaveAsync(new HistoryItem("/a", time, TransferHistoryItemType.Upload));

            var culture = CultureInfo.CurrentCulture;
            // th-TH defaults to the Thai Buddhist calendar, whose year numbers differ, so a
            // culture-dependent read would return a different DateTime.
            CultureInfo.CurrentCulture = new CultureInfo("th-TH");
            try
            {
                // Assert.Single also proves exactly one row was saved; DateTime equality compares
                // ticks only, not Kind.
                Assert.Equal(time, Assert.Single(await history.GetAllAsync()).Time);
            }
            finally
            {
                // Restored in finally so a failing assertion doesn't leave the thread's culture
                // changed for later tests.
                CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// Minimal history item for SaveAsync; the test checks only the time read back, not the
        /// fixed Id, IsDirectory or Size.
        /// </summary>
        private record HistoryItem(string FullPath, DateTime Time, TransferHistoryItemType Type) : ITransferHistoryItem
        {
            public int Id => 0;
            public bool IsDirectory => false;
            public long Size => 1;
        }
    }
}
