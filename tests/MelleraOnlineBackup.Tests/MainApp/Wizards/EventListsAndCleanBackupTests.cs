/*
 * UI-level tests of the event window, the General tab's empty-queues and log-file actions, the
 * clean-backup wizard and the Schedule tab, each over a fresh WizardsContext. The tests seed the
 * DAOs or the server directly with small records that implement the app's item interfaces, then
 * drive the view models and check the DAOs, the server listing or files on disk. The wizard tests
 * move through pages with RunAsync, which returns the exception raised, or null, and takes a
 * condition to wait for.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Mellera.Api4.Wrapper.Entities;
using Mellera.Api4.Wrapper.Exceptions;
using Mellera.Api4.Wrapper.Services;
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Enumerators;
using Mellera.OnlineBackup.Core.Helpers;
using Mellera.OnlineBackup.UI.ViewModels;
using Mellera.OnlineBackup.UI.ViewModels.Settings;
using MelleraOnlineBackup.Tests.Common;
using Xunit;
using static MelleraOnlineBackup.Tests.Core.CoreContext;
using static MelleraOnlineBackup.Tests.MainApp.Wizards.WizardsContext;

namespace MelleraOnlineBackup.Tests.MainApp.Wizards
{
    [Collection(LocalDatabase.Collection)]
    public class EventListsAndCleanBackupTests
    {
        // A18/A20: the event lists show what the DAOs hold; empty queues (General tab) empties the
        // queue, failed, blacklist and deserted tables and keeps the history.
        [Fact]
        public async Task EventListsShowTheDaosAndEmptyQueuesClearsThem()
        {
            using var core = await WizardsContext.CreateAsync();
            // These files must exist on disk, because Item reads its Size from the file's length.
            var queued = core.File("queued.txt", 1);
            var failed = core.File("failed.txt", 2);
            var tooLarge = core.File("large.bin", 3);
            // Each table gets one row: a queued file, a failed file, a file blacklisted for size,
            // a deserted path and a history entry.
            await core.Resolve<IUploadQueueDao>().SaveAsync(new Item(queued), None);
            await core.Resolve<IUploadQueueDao>().SaveFailedAsync(new Item(failed), None);
            await core.Resolve<IBlackListDao>().SaveAsync(new Item(tooLarge, BlackListReason.FileSize), None);
            await core.Resolve<IDesertedFileListDao>().SaveAsync(new Deserted(@"C:\Old.txt"), None);
            await core.Resolve<ITransferHistoryDao>().SaveAsync(new History(@"C:\Done.txt"), None);

            var events = core.Resolve<EventWindowViewModel>();
            await events.LoadViewModelDataAsync(None);

            Assert.Equal(queued, Assert.Single(events.UploadQueueViewModel.UploadQueueItemList).Path);
            // The comparison keeps order, so the failed item must come before the blacklisted one.
            Assert.Equal(new[] { (failed, UnuploadedItemType.Failed), (tooLarge, UnuploadedItemType.Blacklisted) },
                events.UnuploadedViewModel.UnuploadedItemList.Select(u => (u.FullPath, u.Type)));
            Assert.Equal(@"C:\Old.txt", Assert.Single(events.DesertedFilesViewModel.DesertedFileItemList).FullPath);
            Assert.Equal(@"C:\Done.txt", Assert.Single(events.UploadHistoryViewModel.TransferHistory).FullPath);

            await core.Resolve<GeneralViewModel>().EmptyQueuesImplementation();

            Assert.Equal(0, await core.Resolve<IUploadQueueDao>().CountAsync(None));
            Assert.Equal(0, await core.Resolve<IUploadQueueDao>().CountFailedAsync(None));
            Assert.Equal(0, await core.Resolve<IBlackListDao>().CountAsync(None));
            Assert.Equal(0, await core.Resolve<IDesertedFileListDao>().CountAsync(None));
            // Emptying the queues leaves the single history row in place.
            Assert.Single(await core.Resolve<ITransferHistoryDao>().GetAllAsync(10, None));
        }

        // A17: the clean-backup wizard deletes the ticked deserted items on the server, children
        // before parents (the server refuses an id it no longer holds), records each in the
        // history and offers them no more.
        [Fact]
        public async Task CleanBackupDeletesTheChosenItemsAndRecordsThem()
        {
            using var core = await WizardsContext.CreateAsync();
            var files = core.Resolve<IFilesService>();
            var clientFolder = (await core.Resolve<IBackupClientsService>().GetClientAsync(core.LicenseId, None)).FolderId;
            // The server tree is client folder, then C, then Old, then Sub, matching the local
            // path C:\Old\Sub.
            var drive = await files.CreateFolderAsync(new FolderMetadata { ParentId = clientFolder, Name = "C" }, None);
            var old = await files.CreateFolderAsync(new FolderMetadata { ParentId = drive.Id, Name = "Old" }, None);
            var sub = await files.CreateFolderAsync(new FolderMetadata { ParentId = old.Id, Name = "Sub" }, None);
            // Both entries are saved with server ids, so Deserted reports them as directories.
            await core.Resolve<IDesertedFileListDao>().SaveAsync(new[] { new Deserted(@"C:\Old", old.Id), new Deserted(@"C:\Old\Sub", sub.Id) }, None);
            var wizard = core.Resolve<DeleteWizardViewModel>();
            var saved = false;
            wizard.ViewModelSaved += (s, e) => saved = true;
            Exception deleteError = null;
            wizard.SummaryViewModel.ViewModelError += (s, e) => deleteError = e.ViewModelException;

            await wizard.LoadViewModelDataAsync(None);
            Assert.Equal(2, wizard.SelectFilesViewModel.DeleteItems.Count());
            wizard.SelectFilesViewModel.CheckAll.Execute(false);
            Assert.Null(await RunAsync(wizard, wizard.Next, () => wizard.ActiveWizardStep == DeleteWizardViewModel.WizardStep.Summary));
            // The summary counts two folders, Old and Sub.
            Assert.Equal(2, wizard.SummaryViewModel.TotalFolders);
            Assert.Null(await RunAsync(wizard, wizard.Finish, () => saved));

            Assert.Null(deleteError);
            // Neither id remains on the server, which shows the child was deleted before its
            // parent.
            Assert.DoesNotContain((await core.ListServerAsync()).Dirs, d => d.Id == old.Id || d.Id == sub.Id);
            var history = await core.Resolve<ITransferHistoryDao>().GetAllAsync(10, None);
            // One Delete history row is expected for each of the two folders.
            Assert.Equal(2, history.Count(h => h.Type == TransferHistoryItemType.Delete));

            // Opened again before any scan, the wizard no longer offers the deleted items.
            var again = core.Resolve<DeleteWizardViewModel>();
            await again.LoadViewModelDataAsync(None);
            Assert.Empty(again.SelectFilesViewModel.DeleteItems);

            // The next scan takes the deleted items off the deserted list.
            await core.Resolve<BackupHelper>().BuildUploadQueueAsync(None);

            // StartsWith covers both C:\Old and C:\Old\Sub.
            Assert.DoesNotContain(await core.Resolve<IDesertedFileListDao>().GetAllAsync(None), d => d.FullPath.StartsWith(@"C:\Old"));
        }

        // A17: a delete the server refuses (the item went since the wizard listed it) is reported
        // as an error, not as a finished clean-up.
        [Fact]
        public async Task CleanBackupReportsARefusedDelete()
        {
            using var core = await WizardsContext.CreateAsync();
            var files = core.Resolve<IFilesService>();
            var clientFolder = (await core.Resolve<IBackupClientsService>().GetClientAsync(core.LicenseId, None)).FolderId;
            var drive = await files.CreateFolderAsync(new FolderMetadata { ParentId = clientFolder, Name = "C" }, None);
            var gone = await files.CreateFolderAsync(new FolderMetadata { ParentId = drive.Id, Name = "Gone" }, None);
            await core.Resolve<IDesertedFileListDao>().SaveAsync(new[] { new Deserted(@"C:\Gone", gone.Id) }, None);
            var wizard = core.Resolve<DeleteWizardViewModel>();
            var saved = false;
            wizard.ViewModelSaved += (s, e) => saved = true;
            await wizard.LoadViewModelDataAsync(None);
            wizard.SelectFilesViewModel.CheckAll.Execute(false);
            Assert.Null(await RunAsync(wizard, wizard.Next, () => wizard.ActiveWizardStep == DeleteWizardViewModel.WizardStep.Summary));
            // The folder is deleted on the server after the summary lists it, so Finish meets an
            // id the server no longer holds.
            await files.DeletePathAsync(gone.Id, None);

            Assert.IsType<ApiException>(await RunAsync(wizard, wizard.Finish, () => saved));
            // The refused delete must not raise ViewModelSaved.
            Assert.False(saved);
        }

        // A15: the default schedule's 12:00 stays 12:00 when the Schedule tab loads and saves it.
        [Fact]
        public async Task ScheduleTabKeepsTheDefaultTime()
        {
            using var core = await WizardsContext.CreateAsync();
            var schedule = core.Resolve<ScheduleViewModel>();

            await schedule.LoadViewModelDataAsync(await core.ApplicationHelper.GetBackupScheduleAsync(None), None);
            await schedule.SaveImplementationAsync(None);

            // After one load and save, the time of day must still be 12:00.
            Assert.Equal(new TimeSpan(12, 0, 0), (await core.ApplicationHelper.GetBackupScheduleAsync(None)).Time.TimeOfDay);
        }

        // A19: the log file is a zip of the program's logs, put where the user finds it.
        [Fact]
        public async Task CreateLogFileZipsTheLogs()
        {
            using var core = await WizardsContext.CreateAsync();
            // A log file is written into the local app data directory, where the zip is expected
            // to pick it up.
            File.WriteAllText(Path.Combine(core.ApplicationHelper.GetLocalAppDataDirectory(), "mainlog.log"), "log line");
            var home = Environment.GetEnvironmentVariable("HOME");
            // HOME is pointed at a temporary folder that contains a Desktop folder, so the zip
            // lands there. The finally block restores HOME and removes the folder.
            var temporaryHome = Directory.CreateTempSubdirectory("mellera-home").FullName;
            Directory.CreateDirectory(Path.Combine(temporaryHome, "Desktop"));
            Environment.SetEnvironmentVariable("HOME", temporaryHome);
            try
            {
                var logFile = await core.Resolve<GeneralViewModel>().CreateLogFileAsync();

                Assert.Equal(Path.Combine(temporaryHome, "Desktop"), Path.GetDirectoryName(logFile));
                using var zip = ZipFile.OpenRead(logFile);
                // The entry is opened by its bare file name, and its text must match what was
                // written.
                using var entry = new StreamReader(zip.GetEntry("mainlog.log").Open());
                Assert.Equal("log line", entry.ReadToEnd());
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", home);
                Directory.Delete(temporaryHome, true);
            }
        }

        /// <summary>
        /// Queue and blacklist items over real files. RemoteId is empty, the times are the moment
        /// of each read, and Size reads the file's length on every access.
        /// </summary>
        private record Item(string FullPath, BlackListReason BlackListReason = BlackListReason.None) : IResourceItem
        {
            public Guid RemoteId => Guid.Empty;
            public string Name => Path.GetFileName(FullPath);
            public DateTime Created => DateTime.UtcNow;
            public DateTime Modified => DateTime.UtcNow;
            public DateTime Accessed => DateTime.UtcNow;
            public FileAttributes Attributes => FileAttributes.Normal;
            public long Size => new FileInfo(FullPath).Length;
        }

        private record Deserted(string FullPath, Guid RemoteId = default) : IDesertedFileItem
        {
            public int Id => 0;
            /// <summary>
            /// IsDirectory is true only when a server id is given, so C:\Old.txt counts as a file.
            /// </summary>
            public bool IsDirectory => RemoteId != Guid.Empty;
            public long Size => 0;
            public DateTime DetectedDate => DateTime.UtcNow;
        }

        /// <summary>
        /// A history row for an upload of size 1, stamped with the local time at each read.
        /// </summary>
        private record History(string FullPath) : ITransferHistoryItem
        {
            public int Id => 0;
            public bool IsDirectory => false;
            public DateTime Time => DateTime.Now;
            public long Size => 1;
            public TransferHistoryItemType Type => TransferHistoryItemType.Upload;
        }
    }
}
