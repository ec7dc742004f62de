/*
 * Builds the full backup environment for Core tests on top of LocalDatabase. CreateAsync makes the
 * database, registers the scheduler, Api4 and Core components in the static container, then signs
 * in, grants a licence in the server folder, registers this computer's client and saves a backup
 * set and default schedule. Tests write files into Folder, wait for bus messages with NextAsync
 * and read the server's contents with ListServerAsync. Register must run before sign-in, which
 * resolves the identity and client services. Dispose stops the scheduler after its jobs, then the
 * fiber, then the database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Mellera.Api4.Wrapper.Configuration;
using Mellera.Api4.Wrapper.Entities;
using Mellera.Api4.Wrapper.Local;
using Mellera.Api4.Wrapper.Services;
using Mellera.Api4.Wrapper.Services.Caching;
using Mellera.Api4.Wrapper.Services.Impl;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.Common.Ioc;
using Mellera.OnlineBackup.Common.Messaging;
using Mellera.OnlineBackup.CommonUI.Messaging;
using Mellera.OnlineBackup.Core.Helpers;
using Mellera.OnlineBackup.Core.Managers;
using Mellera.OnlineBackup.Core.Managers.Impl;
using Mellera.OnlineBackup.Core.Watchers;
using Mellera.OnlineBackup.Core.Watchers.Impl;
using MelleraOnlineBackup.Tests.Common;
using Quartz;
using Quartz.Impl;
using Retlang.Channels;
using Retlang.Fibers;

namespace MelleraOnlineBackup.Tests.Core
{
    /// <summary>
    /// A LocalDatabase with the Quartz, Api4 and Core parts registered as 002's DependencyInjection
    /// registers them (the restore client's RestoreManager and DownloadService alike), the
    /// stand-in server in the temporary folder, a signed-in account whose free licence (given by
    /// this test code) registers this computer's client, and a backup set over Folder.
    /// </summary>
    internal sealed class CoreContext : IDisposable
    {
        /// <summary>
        /// The user name used both for sign-in and for the free licence on the server.
        /// </summary>
        public const string Username = "anna";
        public static readonly CancellationToken None = CancellationToken.None;

        private readonly LocalDatabase m_Database;
        /// <summary>
        /// Delivers bus messages to NextAsync's handlers; started in the constructor and disposed
        /// just before the database.
        /// </summary>
        private readonly IFiber m_Fiber = new PoolFiber();

        public string Folder { get; }
        public ServiceOptions ServiceOptions { get; }
        /// <summary>
        /// A new id per context, used to register the client and in the backup set, and by
        /// ListServerAsync to find the client.
        /// </summary>
        public Guid LicenseId { get; } = Guid.NewGuid();
        public IWindsorContainer Container => m_Database.Container;

        private CoreContext(LocalDatabase database)
        {
            m_Database = database;
            // Both folders lie under the database root, so disposing the database deletes them.
            Folder = Directory.CreateDirectory(Path.Combine(database.Root, "backup")).FullName;
            // The trailing slash makes relative service paths resolve inside the server folder
            // rather than beside it.
            ServiceOptions = new ServiceOptions { BaseUri = new Uri(Directory.CreateDirectory(Path.Combine(database.Root, "server")).FullName + "/") };
            m_Fiber.Start();
        }

        public static async Task<CoreContext> CreateAsync()
        {
            // The order matters: the database first, then registrations, then sign-in, which
            // resolves IIdentityService and ITokenStore.
            var context = new CoreContext(await LocalDatabase.CreateAsync());
            context.Register();
            await context.SignInAndRegisterClientAsync();
            return context;
        }

        public T Resolve<T>() => Container.Resolve<T>();

        public IApplicationHelper ApplicationHelper => Resolve<IApplicationHelper>();

        /// <summary>
        /// Writes a file of the given size under Folder, creating any missing parent folders.
        /// </summary>
        public string File(string relativePath, int size)
        {
            var path = Path.Combine(Folder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var content = new byte[size];
            // Random is seeded with the size, so two files of equal size get identical bytes while
            // files of different sizes differ.
            new Random(size).NextBytes(content);
            System.IO.File.WriteAllBytes(path, content);
            return path;
        }

        /// <summary>
        /// The next message on one of the bus's channels.
        /// </summary>
        public Task<T> NextAsync<T>(Func<IMessageBus, IChannel<T>> channel)
        {
            // RunContinuationsAsynchronously keeps the test's continuation off the fiber's thread.
            var next = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The subscription starts at call time, so a message published before NextAsync is
            // called is missed; TrySetResult ignores every message after the first.
            channel(Resolve<IMessageBus>()).Subscribe(m_Fiber, m => next.TrySetResult(m));
            // Fails with a TimeoutException if no message comes within one minute.
            return next.Task.WaitAsync(TimeSpan.FromMinutes(1));
        }

        /// <summary>
        /// The client's files and folders on the server.
        /// </summary>
        public async Task<Root> ListServerAsync()
        {
            // Looks up the client registered under LicenseId, then lists the contents of its
            // folder on the server.
            var client = await Resolve<IBackupClientsService>().GetClientAsync(LicenseId, None);
            return await Resolve<IInternalClientService>().GetFileListAsync(client.FolderId, None);
        }

        private void Register()
        {
            Container.Register(
                Component.For<IMessageBus, IUiMessageBus>().ImplementedBy<MessageBus>(),
                Component.For<BackupHelper>().ImplementedBy<BackupHelper>(),
                // RegisterQuartz
                Component.For<IScheduler>().UsingFactoryMethod(() =>
                    {
                        // Blocks on the scheduler task with .Result because the container's
                        // factory method is synchronous.
                        var scheduler = StdSchedulerFactory.GetDefaultScheduler().Result;
                        // Jobs are built from the static container, the same one the tests
                        // register into.
                        scheduler.JobFactory = new IocJobFactory(Mellera.OnlineBackup.Common.Ioc.Container.Instance);
                        return scheduler;
                    }, managedExternally: false)
                    .OnDestroy(s => s.Shutdown()),
                Component.For<IBackupJob>().ImplementedBy<BackupJob>().LifeStyle.Transient,
                Component.For<IDeleteJob>().ImplementedBy<DeleteJob>().LifeStyle.Transient,
                // RegisterApi4Wrapper (ITokenStore is LocalDatabase's)
                Component.For<IClient, Client>().Instance(Client.GetClient(Resolve<IConfigurationHelper>())),
                Component.For<IIdentityService>().ImplementedBy<IdentityService>(),
                Component.For<ServiceOptions>().Instance(ServiceOptions),
                Component.For<IInternalClientService>().ImplementedBy<InternalClientService>(),
                Component.For<IFilesService>().ImplementedBy<FilesService>(),
                Component.For<IUploadService>().ImplementedBy<UploadService>(),
                Component.For<ICache<BackupPolicy>>().ImplementedBy<DefaultCache<BackupPolicy>>()
                    .DependsOn(Dependency.OnValue<TimeSpan>(TimeSpan.FromHours(24))),
                Component.For<IBackupClientsService>().ImplementedBy<CachingBackupClientsService>(),
                Component.For<IBackupClientsService>().ImplementedBy<PolicyComplementBackupClientsService>(),
                Component.For<IBackupClientsService>().ImplementedBy<BackupClientsService>(),
                // RegisterCore
                Component.For<IUploadManager>().ImplementedBy<UploadManager>(),
                Component.For<IBackupManager>().ImplementedBy<BackupManager>(),
                Component.For<IDeleteManager>().ImplementedBy<DeleteManager>(),
                Component.For<IRealTimeBackupWatcher>().ImplementedBy<RealTimeBackupWatcher>(),
                Component.For<IConnectionWatcher>().ImplementedBy<ConnectionWatcher>(),
                // the restore client
                Component.For<IRestoreManager>().ImplementedBy<RestoreManager>(),
                Component.For<IDownloadService>().ImplementedBy<DownloadService>());
        }

        /// <summary>
        /// Signs in as LoginService does (the code comes back in the redirect), gives the account
        /// a free licence, registers the client as the setup wizard does and saves the backup set
        /// and the default schedule.
        /// </summary>
        private async Task SignInAndRegisterClientAsync()
        {
            // The authorize URL's redirect already carries the code, as the browser flow would
            // return it.
            var identity = Resolve<IIdentityService>();
            var redirect = new Uri(identity.CreateAuthorizeUrl("http://localhost:14000/", Username));
            // Takes the text between the first and second '=' and unescapes it, which is the whole
            // code as long as the query holds a single parameter.
            var code = Uri.UnescapeDataString(redirect.Query.Split('=')[1]);
            // The exchanged token is saved in the database-backed token store registered by
            // LocalDatabase.
            await Resolve<ITokenStore>().SaveAsync(await identity.ExchangeAuthorizationCodeForTokenAsync(code, "http://localhost:14000/", None), None);

            // The licence is added to the server folder before the client is registered under
            // LicenseId.
            StubServer.AddFreeLicence(ServiceOptions, Username);
            await Resolve<IBackupClientsService>().RegisterClientAsync(LicenseId, "PC", None);

            // The first backup set starts with LastScan at DateTime.MinValue.
            await SetBackupSetAsync(DateTime.MinValue);
            await ApplicationHelper.SetBackupScheduleAsync(ApplicationHelper.GenerateDefaultBackupSchedule(), None);
        }

        /// <summary>
        /// Saves the backup set over Folder and any other given folders (as an update once it
        /// exists).
        /// </summary>
        public async Task SetBackupSetAsync(DateTime lastScan, params string[] otherFolders)
        {
            // Reuses the stored set's id so a second call updates it; with no set yet the id is 0.
            var id = (await ApplicationHelper.GetBackupSetAsync(None))?.Id ?? 0;
            // Folder always comes first among the included paths, followed by the other folders in
            // the given order.
            await ApplicationHelper.SetBackupSetAsync(new BackupSet { Id = id, LicenseId = LicenseId, IncludedPaths = otherFolders.Prepend(Folder).Select(f => new BackupSetItem(f)).ToArray(), LastScan = lastScan }, None);
        }

        public void Dispose()
        {
            // A job still running would reach the next test's database through the static
            // container (ApplicationHelper), so the scheduler stops only when its jobs have ended.
            Resolve<IScheduler>().Shutdown(true).Wait();
            m_Fiber.Dispose();
            // The database goes last: it disposes the static container and deletes the temporary
            // folder, including Folder and the server folder.
            m_Database.Dispose();
        }

        /// <summary>
        /// Settable IBackupSet so SetBackupSetAsync can pass the id, licence, paths and last scan.
        /// </summary>
        private class BackupSet : IBackupSet
        {
            public int Id { get; set; }
            public Guid LicenseId { get; set; }
            public string Name => "PC";
            public IEnumerable<IBackupSetItem> IncludedPaths { get; set; }
            public IEnumerable<IBackupSetItem> ExcludedPaths => Enumerable.Empty<IBackupSetItem>();
            public LastStatus LastStatus => LastStatus.Ok;
            public DateTime LastScan { get; set; }
        }

        /// <summary>
        /// Each item is an included directory.
        /// </summary>
        private record BackupSetItem(string Path) : IBackupSetItem
        {
            public bool IsDirectory => true;
            public BackupSetItemType Type => BackupSetItemType.Include;
        }
    }
}
