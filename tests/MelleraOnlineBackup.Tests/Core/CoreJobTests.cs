using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Mellera.Api4.Wrapper.Entities;
using Mellera.Api4.Wrapper.Services;
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Enumerators;
using Mellera.OnlineBackup.Core.Helpers;
using Mellera.OnlineBackup.Core.Managers;
using Mellera.OnlineBackup.Core.Watchers;
using MelleraOnlineBackup.Tests.Common;
using Quartz;
using Xunit;
using static MelleraOnlineBackup.Tests.Core.CoreContext;

namespace MelleraOnlineBackup.Tests.Core
{
    [Collection(LocalDatabase.Collection)]
    public class CoreJobTests
    {
        // A6: the backup manager's start scans a set that was never scanned.
        [Fact]
        public async Task ScanQueuesTheBackupSetAndBlacklistsWhatThePolicyExcludes()
        {
            using var core = await CoreContext.CreateAsync();
            var file = core.File("a.txt", 3);
            var subFile = core.File(Path.Combine("sub", "b.txt"), 5);
            var excluded = core.File("c.tmp", 1);
            await core.Resolve<IScheduler>().Start();
            var scanEnded = core.NextAsync(bus => bus.OnBackupScanEnded);

            await core.Resolve<IBackupManager>().StartAsync(None);

            Assert.Null((await scanEnded).Error);
            var queue = await core.Resolve<IUploadQueueDao>().GetAllAsync(100, None);
            Assert.Equal(new[] { core.Folder, file, Path.GetDirectoryName(subFile), subFile }.OrderBy(p => p), queue.Select(q => q.Path).OrderBy(p => p));
            var blackListed = Assert.Single(await core.Resolve<IBlackListDao>().GetAllAsync(None));
            Assert.Equal((excluded, BlackListReason.BlackListedFileName), (blackListed.Path, blackListed.Reason));
            Assert.Equal(LastStatus.Ok, (await core.ApplicationHelper.GetBackupSetAsync(None)).LastStatus);
        }

        // A7: the upload manager takes what the scan queues.
        [Fact]
        public async Task UploadSendsTheQueueToTheServer()
        {
            using var core = await CoreContext.CreateAsync();
            var small = core.File("a.txt", 3);
            var large = core.File(Path.Combine("sub", "large.bin"), 5_000_123);
            core.Resolve<IUploadManager>();
            var uploadEnded = core.NextAsync(bus => bus.OnUploadEnded);

            await core.Resolve<BackupHelper>().BuildUploadQueueAsync(None);

            var ended = await uploadEnded;
            Assert.Null(ended.Error);
            Assert.Equal(4, ended.UploadedItems);
            // Linux paths hold no backslash, so the tree lands flat under the client's folder.
            var server = await core.ListServerAsync();
            foreach (var path in new[] { small, large })
            {
                var uploaded = Assert.Single(server.Files, f => f.Name == Path.GetFileName(path));
                using var content = new MemoryStream();
                using (var download = await core.Resolve<IDownloadService>().GetFileAsync(uploaded.Id, None))
                {
                    await download.CopyToAsync(content);
                }
                Assert.Equal(File.ReadAllBytes(path), content.ToArray());
            }
        }

        // A8
        [Fact]
        public async Task WatcherQueuesAFileCreatedAfterItStarts()
        {
            using var core = await CoreContext.CreateAsync();
            var watcher = core.Resolve<IRealTimeBackupWatcher>();
            var queueChanged = core.NextAsync(bus => bus.OnUploadQueueChanged);
            await watcher.StartAsync(None);

            var created = core.File("new.txt", 4);

            await queueChanged;
            Assert.True(await core.Resolve<IUploadQueueDao>().ExsistsAsync(created, None));
        }

        // A9: 30 days chosen; the last scan found both items missing.
        [Fact]
        public async Task AutomaticDeleteRemovesDesertedItemsPastTheirQuarantine()
        {
            using var core = await CoreContext.CreateAsync();
            var rootId = (await core.Resolve<IBackupClientsService>().GetClientAsync(core.LicenseId, None)).FolderId;
            var files = core.Resolve<IFilesService>();
            var old = await files.CreateFolderAsync(new FolderMetadata { ParentId = rootId, Name = "old" }, None);
            var recent = await files.CreateFolderAsync(new FolderMetadata { ParentId = rootId, Name = "recent" }, None);
            var desertedFiles = core.Resolve<IDesertedFileListDao>();
            await desertedFiles.SaveAsync(new IDesertedFileItem[]
            {
                new DesertedFileItem(old.Id, Path.Combine(core.Folder, "old"), DateTime.UtcNow.AddDays(-31)),
                new DesertedFileItem(recent.Id, Path.Combine(core.Folder, "recent"), DateTime.UtcNow.AddDays(-1))
            }, None);
            await core.ApplicationHelper.SetIsAutomaticDeleteActiveAsync(true, None);
            await core.ApplicationHelper.SetSelectedAutomaticDeleteSettingAsync(30, None);
            await core.SetBackupSetAsync(DateTime.UtcNow);
            await core.Resolve<IScheduler>().Start();
            var deleteEnded = core.NextAsync(bus => bus.OnDeleteJobEnded);

            await core.Resolve<IDeleteManager>().StartAsync(None);

            Assert.Null((await deleteEnded).Error);
            Assert.Equal(new[] { "recent" }, (await core.ListServerAsync()).Dirs.Select(d => d.Name).Where(n => n != ""));
            var history = Assert.Single(await core.Resolve<ITransferHistoryDao>().GetAllAsync(10, None));
            Assert.Equal((Path.Combine(core.Folder, "old"), TransferHistoryItemType.Delete), (history.FullPath, history.Type));
            Assert.Equal(Path.Combine(core.Folder, "recent"), Assert.Single(await desertedFiles.GetAllAsync(None)).FullPath);
        }

        // C3: the restore wizard has queued two uploaded files and one the server no longer has.
        [Fact]
        public async Task RestoreDownloadsTheQueueAndSkipsWhatTheServerLacks()
        {
            using var core = await CoreContext.CreateAsync();
            var small = core.File("a.txt", 3);
            var large = core.File(Path.Combine("sub", "b.bin"), 150_000);
            File.SetLastWriteTimeUtc(small, new DateTime(2020, 5, 1, 12, 30, 15, DateTimeKind.Utc));
            core.Resolve<IUploadManager>();
            var uploadEnded = core.NextAsync(bus => bus.OnUploadEnded);
            await core.Resolve<BackupHelper>().BuildUploadQueueAsync(None);
            Assert.Null((await uploadEnded).Error);

            var destination = Path.Combine(Path.GetDirectoryName(core.Folder), "restored");
            var queue = (await core.ListServerAsync()).Files
                .Select(f => new RestoreQueueItem(f.Id, Path.Combine(destination, f.Name), f.Size, f.Modified, core.LicenseId))
                .Append(new RestoreQueueItem(Guid.NewGuid(), Path.Combine(destination, "gone.txt"), 1, DateTime.UtcNow, core.LicenseId));
            await core.Resolve<IRestoreQueueDao>().SaveAsync(queue, None);
            var restoreEnded = core.NextAsync(bus => bus.OnRestoreEnded);

            await core.Resolve<IRestoreManager>().StartAsync(None);

            var ended = await restoreEnded;
            Assert.Null(ended.Error);
            Assert.Equal(2, ended.RestoredItems);
            foreach (var path in new[] { small, large })
            {
                var restored = Path.Combine(destination, Path.GetFileName(path));
                Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(restored));
                Assert.Equal(File.GetLastWriteTimeUtc(path).ToString("s"), File.GetLastWriteTimeUtc(restored).ToString("s"));
            }
            Assert.False(File.Exists(Path.Combine(destination, "gone.txt")));
        }

        private record DesertedFileItem(Guid RemoteId, string FullPath, DateTime DetectedDate) : IDesertedFileItem
        {
            public int Id => 0;
            public bool IsDirectory => true;
            public long Size => 0;
        }

        private record RestoreQueueItem(Guid RemoteId, string LocalPath, long Size, DateTime ModifyDate, Guid LicenseId) : IRestoreQueueItem
        {
            public int Id => 0;
            public bool IsDirectory => false;
        }
    }
}
