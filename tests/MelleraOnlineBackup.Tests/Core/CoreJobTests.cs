/*
 * End-to-end tests of the core's scan, upload, real-time watch, automatic delete and restore
 * paths, run against the local database and the server that CoreContext sets up. Each test builds
 * its own context in a using block. Each test subscribes with NextAsync before it triggers the
 * work, so the bus event it awaits cannot pass before the wait begins. Each test then checks the
 * DAOs, the server listing or files on disk. The collection attribute makes these tests run one at
 * a time with the other classes in the same collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Mellera.Api4.Wrapper.Entities;
using Mellera.Api4.Wrapper.Services;
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Enumerators;
using Mellera.OnlineBackup.Common.Messaging;
using Mellera.OnlineBackup.Common.Messaging.Messages;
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
            // Quartz schedulers begin in standby, and Start lets their triggers fire, which the
            // manager's start needs here.
            await core.Resolve<IScheduler>().Start();
            var scanEnded = core.NextAsync(bus => bus.OnBackupScanEnded);

            await core.Resolve<IBackupManager>().StartAsync(None);

            Assert.Null((await scanEnded).Error);
            var queue = await core.Resolve<IUploadQueueDao>().GetAllAsync(100, None);
            // Four rows are expected: the backup folder itself, a.txt, the sub folder and
            // sub/b.txt, so folders are queued too. c.tmp is absent. Both sides are sorted because
            // the DAO's order is not part of the check.
            Assert.Equal(new[] { core.Folder, file, Path.GetDirectoryName(subFile), subFile }.OrderBy(p => p), queue.Select(q => q.Path).OrderBy(p => p));
            // Assert.Single fails unless exactly one path was blacklisted: c.tmp, because of its
            // file name.
            var blackListed = Assert.Single(await core.Resolve<IBlackListDao>().GetAllAsync(None));
            Assert.Equal((excluded, BlackListReason.BlackListedFileName), (blackListed.Path, blackListed.Reason));
            // A scan that ends without error leaves the set's last status at Ok.
            Assert.Equal(LastStatus.Ok, (await core.ApplicationHelper.GetBackupSetAsync(None)).LastStatus);
        }

        // A7: the upload manager takes what the scan queues.
        [Fact]
        public async Task UploadSendsTheQueueToTheServer()
        {
            using var core = await CoreContext.CreateAsync();
            var small = core.File("a.txt", 3);
            // The large file's 5,000,123 bytes are compared byte for byte after download, so a
            // copy that is short or padded fails.
            var large = core.File(Path.Combine("sub", "large.bin"), 5_000_123);
            // The manager is resolved but never called. The upload after BuildUploadQueueAsync,
            // and its ended message, are expected to come from this instance acting on its own.
            core.Resolve<IUploadManager>();
            var uploadEnded = core.NextAsync(bus => bus.OnUploadEnded);

            await core.Resolve<BackupHelper>().BuildUploadQueueAsync(None);

            var ended = await uploadEnded;
            Assert.Null(ended.Error);
            // Four items are counted: the backup folder, a.txt, the sub folder and large.bin.
            // Folder rows count as uploaded items.
            Assert.Equal(4, ended.UploadedItems);
            // Linux paths hold no backslash, so the tree lands flat under the client's folder.
            var server = await core.ListServerAsync();
            foreach (var path in new[] { small, large })
            {
                // Each file is matched on the server by name alone, and Assert.Single requires
                // that name to occur once in the flat listing.
                var uploaded = Assert.Single(server.Files, f => f.Name == Path.GetFileName(path));
                using var content = new MemoryStream();
                // The file is fetched by the id the listing gives and copied into memory before it
                // is compared with the local bytes.
                using (var download = await core.Resolve<IDownloadService>().GetFileAsync(uploaded.Id, None))
                {
                    await download.CopyToAsync(content);
                }
                Assert.Equal(File.ReadAllBytes(path), content.ToArray());
            }
        }

        // A8: the backup set also holds a folder beside Folder whose name begins with Folder's.
        [Fact]
        public async Task WatcherQueuesWhatIsCreatedOrMovedInAfterItStarts()
        {
            using var core = await CoreContext.CreateAsync();
            // Folder plus "2" gives, for example, /tmp/x/backup and /tmp/x/backup2. The second
            // path begins with the first as a plain string, yet it is not inside it.
            var sibling = Directory.CreateDirectory(core.Folder + "2").FullName;
            // The set is saved again with the sibling as an extra folder, so the watcher must
            // follow both folders.
            await core.SetBackupSetAsync(DateTime.MinValue, sibling);
            var queue = core.Resolve<IUploadQueueDao>();
            // The watcher is started before any file is written, so each file below is created
            // after it starts.
            await core.Resolve<IRealTimeBackupWatcher>().StartAsync(None);

            foreach (var created in new[] { Path.Combine(core.Folder, "new.txt"), Path.Combine(sibling, "new.txt") })
            {
                // A fresh NextAsync on each pass is taken before the write, so each wait is paired
                // with the queue change for that file.
                var queueChanged = core.NextAsync(bus => bus.OnUploadQueueChanged);
                File.WriteAllBytes(created, new byte[4]);
                await queueChanged;
                Assert.True(await queue.ExistsAsync(created, None));
            }

            // A folder moved in is one event; its files get none of their own.
            var outside = Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(core.Folder), "outside")).FullName;
            // The folder is filled outside every watched folder, so writing these 10,000 files
            // raises no watcher event.
            foreach (var i in Enumerable.Range(0, MovedFiles))
                File.WriteAllBytes(Path.Combine(outside, i + ".txt"), new byte[1]);
            var movedIn = core.NextAsync(bus => bus.OnUploadQueueChanged);
            // A move inside the same parent folder is a rename, so the watcher sees one event for
            // the folder and none for the files in it.
            Directory.Move(outside, Path.Combine(core.Folder, "moved"));
            await movedIn;
            // MovedFiles + 3 = 10,003 rows are expected: the two new.txt files, the moved folder
            // and its 10,000 files.
            Assert.Equal(MovedFiles + 3, (await queue.GetAllAsync(MovedFiles + 3, None)).Count());
        }

        // Enough that queueing them takes over a second.
        private const int MovedFiles = 10000;

        // A9: 30 days chosen; the last scan found both items missing. The manager is paused and
        // the setting saved again before it resumes.
        [Fact]
        public async Task AutomaticDeleteRemovesDesertedItemsPastTheirQuarantine()
        {
            using var core = await CoreContext.CreateAsync();
            // This is the client's root folder on the server, and both test folders are created
            // under it.
            var rootId = (await core.Resolve<IBackupClientsService>().GetClientAsync(core.LicenseId, None)).FolderId;
            var files = core.Resolve<IFilesService>();
            var old = await files.CreateFolderAsync(new FolderMetadata { ParentId = rootId, Name = "old" }, None);
            var recent = await files.CreateFolderAsync(new FolderMetadata { ParentId = rootId, Name = "recent" }, None);
            var desertedFiles = core.Resolve<IDesertedFileListDao>();
            // The items were detected 31 days and 1 day ago. Against the 30-day setting, only old
            // is past its quarantine, since 31 > 30 and 1 < 30.
            await desertedFiles.SaveAsync(new IDesertedFileItem[]
            {
                new DesertedFileItem(old.Id, Path.Combine(core.Folder, "old"), DateTime.UtcNow.AddDays(-31)),
                new DesertedFileItem(recent.Id, Path.Combine(core.Folder, "recent"), DateTime.UtcNow.AddDays(-1))
            }, None);
            // Automatic delete is switched on, with 30 days as the chosen setting.
            await core.ApplicationHelper.SetIsAutomaticDeleteActiveAsync(true, None);
            await core.ApplicationHelper.SetSelectedAutomaticDeleteSettingAsync(30, None);
            await core.SetBackupSetAsync(DateTime.UtcNow);
            await core.Resolve<IScheduler>().Start();
            var deleteEnded = core.NextAsync(bus => bus.OnDeleteJobEnded);
            var deleteManager = core.Resolve<IDeleteManager>();
            // The manager is started and then stopped at once, so it is paused before the settings
            // message is published.
            await deleteManager.StartAsync(None);
            await deleteManager.StopAsync(None);

            // As the settings page does; no delete may run while paused (one is due 10 s on).
            core.Resolve<IMessageBus>().OnDeleteSettingsChanged.Publish(new EmptyMessage());
            // The wait lasts 15 s, past the 10 s mark at which a delete is due, so a delete that
            // ran while paused would have completed deleteEnded.
            await Task.WhenAny(deleteEnded, Task.Delay(TimeSpan.FromSeconds(15)));
            Assert.False(deleteEnded.IsCompleted);
            // old is still listed on the server, which confirms that nothing was deleted during
            // the pause.
            Assert.Contains("old", (await core.ListServerAsync()).Dirs.Select(d => d.Name));

            // Starting again lets the pending delete run. deleteEnded was subscribed before the
            // first start and is still the message awaited.
            await deleteManager.StartAsync(None);

            Assert.Null((await deleteEnded).Error);
            // Among the named folders on the server, only recent remains.
            Assert.Equal(new[] { "recent" }, (await core.ListServerAsync()).Dirs.Select(d => d.Name).Where(n => n != ""));
            // There is exactly one history row: a Delete of old's local path.
            var history = Assert.Single(await core.Resolve<ITransferHistoryDao>().GetAllAsync(10, None));
            Assert.Equal((Path.Combine(core.Folder, "old"), TransferHistoryItemType.Delete), (history.FullPath, history.Type));
            // old leaves the deserted list. recent stays on it, because it is still inside its
            // quarantine.
            Assert.Equal(Path.Combine(core.Folder, "recent"), Assert.Single(await desertedFiles.GetAllAsync(None)).FullPath);
        }

        // C3: the restore wizard has queued two uploaded files and one the server no longer has;
        // then the large file once more, its server copy cut short.
        [Fact]
        public async Task RestoreDownloadsTheQueueAndSkipsWhatTheServerLacks()
        {
            using var core = await CoreContext.CreateAsync();
            var small = core.File("a.txt", 3);
            var large = core.File(Path.Combine("sub", "b.bin"), 150_000);
            // The small file gets a fixed last-write time with seconds, and the restore must carry
            // that time over.
            File.SetLastWriteTimeUtc(small, new DateTime(2020, 5, 1, 12, 30, 15, DateTimeKind.Utc));
            // As in the upload test, resolving the manager lets the built queue upload, and the
            // restore below needs those server copies.
            core.Resolve<IUploadManager>();
            var uploadEnded = core.NextAsync(bus => bus.OnUploadEnded);
            await core.Resolve<BackupHelper>().BuildUploadQueueAsync(None);
            Assert.Null((await uploadEnded).Error);

            // Files are restored into a folder beside the backup folder, so the originals remain
            // to compare against.
            var destination = Path.Combine(Path.GetDirectoryName(core.Folder), "restored");
            // There is one restore row per server file, plus one row with a fresh Guid that the
            // server holds nothing for.
            var queue = (await core.ListServerAsync()).Files
                .Select(f => new RestoreQueueItem(f.Id, Path.Combine(destination, f.Name), f.Size, f.Modified, core.LicenseId))
                .Append(new RestoreQueueItem(Guid.NewGuid(), Path.Combine(destination, "gone.txt"), 1, DateTime.UtcNow, core.LicenseId));
            await core.Resolve<IRestoreQueueDao>().SaveAsync(queue, None);
            var restoreEnded = core.NextAsync(bus => bus.OnRestoreEnded);

            await core.Resolve<IRestoreManager>().StartAsync(None);

            var ended = await restoreEnded;
            Assert.Null(ended.Error);
            // Two items count as restored, the two files. gone.txt is passed over without an error
            // and is not counted.
            Assert.Equal(2, ended.RestoredItems);
            foreach (var path in new[] { small, large })
            {
                var restored = Path.Combine(destination, Path.GetFileName(path));
                Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(restored));
                // The "s" format goes down to the second, so differences below one second are
                // ignored.
                Assert.Equal(File.GetLastWriteTimeUtc(path).ToString("s"), File.GetLastWriteTimeUtc(restored).ToString("s"));
            }
            Assert.False(File.Exists(Path.Combine(destination, "gone.txt")));

            // The server's copy of the large file now ends halfway through its listed size.
            var blob = Directory.GetFiles(core.ServiceOptions.BaseUri.LocalPath, "*", SearchOption.AllDirectories).Single(f => new FileInfo(f).Length == 150_000);
            // The blob is cut to 75,000 bytes, half its length, while the listed size stays
            // 150,000.
            using (var stream = File.OpenWrite(blob))
                stream.SetLength(75_000);
            // Only the large file's row is queued again, picked out by its listed size of 150,000.
            await core.Resolve<IRestoreQueueDao>().SaveAsync(queue.Where(q => q.Size == 150_000), None);
            restoreEnded = core.NextAsync(bus => bus.OnRestoreEnded);

            // Paused and resumed, as the restore window does.
            await core.Resolve<IRestoreManager>().StopAsync(None);
            await core.Resolve<IRestoreManager>().StartAsync(None);

            ended = await restoreEnded;
            // The short copy ends the run with an error. Nothing counts as restored, and its row
            // stays in the restore queue.
            Assert.NotNull(ended.Error);
            Assert.Equal(0, ended.RestoredItems);
            Assert.Equal(1, await core.Resolve<IRestoreQueueDao>().CountAsync(None));
        }

        /// <summary>
        /// Deserted entries take a server id, a local path and a detection date. Every entry is a
        /// directory, with id 0 and size 0.
        /// </summary>
        private record DesertedFileItem(Guid RemoteId, string FullPath, DateTime DetectedDate) : IDesertedFileItem
        {
            public int Id => 0;
            public bool IsDirectory => true;
            public long Size => 0;
        }

        /// <summary>
        /// These are restore rows built from the server listing, each with id 0 and none of them a
        /// directory.
        /// </summary>
        private record RestoreQueueItem(Guid RemoteId, string LocalPath, long Size, DateTime ModifyDate, Guid LicenseId) : IRestoreQueueItem
        {
            public int Id => 0;
            public bool IsDirectory => false;
        }
    }
}
