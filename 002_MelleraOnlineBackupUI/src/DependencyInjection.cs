/*
 * Builds the application's Castle Windsor object graph: `RegisterOnlineBackup` registers the UI
 * types, then chains private extension methods that each add one group (Quartz scheduling, the API
 * wrapper services, core managers, DAOs) and return the same container. The two last steps,
 * `SetupClientId` and `ConfigureResourceHelper`, resolve already registered components rather than
 * register new ones, so they must stay at the end of the chain. Where several components share one
 * service, registration order sets which one is the default. Components with no lifestyle given
 * use Windsor's default singleton lifestyle.
 */
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Quartz.Impl;
using Mellera.Api4.Wrapper.Configuration;
using Mellera.Api4.Wrapper.Entities;
using Mellera.Api4.Wrapper.Services;
using Mellera.Api4.Wrapper.Services.Caching;
using Mellera.Api4.Wrapper.Services.Impl;
using Mellera.OnlineBackup.BaseResources;
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.Common.Dao.Caching;
using Mellera.OnlineBackup.Common.Dao.Impl;
using Mellera.OnlineBackup.Common.Data;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Helpers;
using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.Common.Ioc;
using Mellera.OnlineBackup.Common.Messaging;
using Mellera.OnlineBackup.Common.Utils;
using Mellera.OnlineBackup.Core.Helpers;
using Mellera.OnlineBackup.Core.Managers;
using Mellera.OnlineBackup.Core.Managers.Impl;
using Mellera.OnlineBackup.Core.Watchers;
using Mellera.OnlineBackup.Core.Watchers.Impl;
using Mellera.OnlineBackup.UI.Managers;
using Mellera.OnlineBackup.UI.Managers.Impl;
using Mellera.OnlineBackup.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace Mellera.OnlineBackup.UI
{
    /// <summary>
    /// Holds Windsor extension methods; every method returns the container it was given, so calls
    /// can be chained.
    /// </summary>
    public static class DependencyInjection
    {
        /// <summary>
        /// The caller supplies `serviceOptions` and `configurationHelper`; both are registered as
        /// fixed instances rather than built by the container.
        /// </summary>
        public static IWindsorContainer RegisterOnlineBackup(this IWindsorContainer container,
            ServiceOptions serviceOptions, IConfigurationHelper configurationHelper)
        {
            // View models and windows are transient, so each resolve gives a new object. Listing
            // two interfaces in one `For` makes them share a single singleton, as `WindowManager`
            // and `MessageBus` do here.
            return container
                .Register(
                    Classes
                        .FromAssemblyInDirectory(new AssemblyFilter(""))
                        .BasedOn<ViewModelBase>()
                        .LifestyleTransient(),
                    Classes
                        .FromAssemblyInDirectory(new AssemblyFilter(""))
                        .BasedOn<Window>()
                        .WithService.Self()
                        .LifestyleTransient(),
                    Component
                        .For<IWindowManager, CommonUI.Managers.IWindowManagerBase>()
                        .ImplementedBy<WindowManager>(),
                    Component
                        .For<IConnectionManager>()
                        .ImplementedBy<ConnectionManager>(),
                    Component
                        .For<CommonUI.Managers.IShutdownManager>()
                        .ImplementedBy<CommonUI.Managers.Impl.ShutdownManager>(),
                    Component
                        .For<IConnectionWatcher>()
                        .ImplementedBy<ConnectionWatcher>(),
                    Component
                        .For<IMessageBus, CommonUI.Messaging.IUiMessageBus>()
                        .ImplementedBy<CommonUI.Messaging.MessageBus>(),
                    Component
                        .For<IApplicationHelper>()
                        .ImplementedBy<ApplicationHelper>(),
                    Component
                        .For<IConfigurationHelper>()
                        .Instance(configurationHelper),
                    Component.For<Common.Helpers.DatabaseHelper>()
                        .ImplementedBy<Common.Helpers.DatabaseHelper>(),
                    Component.For<Core.Helpers.BackupHelper>()
                        .ImplementedBy<Core.Helpers.BackupHelper>())
                .RegisterQuartz()
                .RegisterApi4Wrapper(serviceOptions, configurationHelper)
                .RegisterCore()
                .RegisterDao()
                .RegisterCommonUi()
                .SetupClientId()
                .ConfigureResourceHelper();
        }

        /// <summary>
        /// Registers the Quartz scheduler and the three job types it runs.
        /// </summary>
        private static IWindsorContainer RegisterQuartz(this IWindsorContainer container)
        {
            // The factory method runs lazily, on the first resolve of `IScheduler`, not during
            // registration.
            return container.Register(
                Component
                    .For<Quartz.IScheduler>()
                    .UsingFactoryMethod(() =>
                    {
                        // `GetDefaultScheduler` is asynchronous; `.Result` blocks until the
                        // scheduler exists, because the factory must return it synchronously.
                        var scheduler = StdSchedulerFactory
                            .GetDefaultScheduler()
                            .Result;
                        // Jobs are created through the static `Common.Ioc.Container.Instance`, not
                        // the `container` argument, so that static must point at a container
                        // holding these job registrations by the time jobs fire.
                        scheduler.JobFactory = new IocJobFactory(Common.Ioc.Container.Instance);
                        // With `managedExternally: false`, Windsor owns the scheduler's lifetime,
                        // so `OnDestroy` calls `Shutdown` when the container releases it. The job
                        // types are transient, so each one resolved is a new instance.
                        return scheduler;
                    }, managedExternally: false)
                    .OnDestroy(s => s.Shutdown()),
                Component
                    .For<IBackupJob>()
                    .ImplementedBy<BackupJob>()
                    .LifeStyle
                    .Transient,
                Component
                    .For<IDeleteJob>()
                    .ImplementedBy<DeleteJob>()
                    .LifeStyle
                    .Transient,
                Component
                    .For<IUpdateJob>()
                    .ImplementedBy<UpdateJob>()
                    .LifeStyle
                    .Transient);
        }

        /// <summary>
        /// Copies two singletons into static properties of `ResourceHelper`, for code that reads
        /// them without going through the container.
        /// </summary>
        private static IWindsorContainer ConfigureResourceHelper(this IWindsorContainer container)
        {
            // Needs `IApplicationHelper` and `IConfigurationHelper` already registered, which
            // `RegisterOnlineBackup` does before calling this.
            ResourceHelper.ApplicationHelper = container.Resolve<IApplicationHelper>();
            ResourceHelper.ConfigurationHelper = container.Resolve<IConfigurationHelper>();
            return container;
        }

        /// <summary>
        /// Changes the shared `Client` instance only when the application helper reports the
        /// resource owner flow.
        /// </summary>
        private static IWindsorContainer SetupClientId(this IWindsorContainer container)
        {
            var appHelper = container.Resolve<IApplicationHelper>();
            // The async call runs inside `Task.Run`, so its continuations do not need the calling
            // thread's synchronization context while `.Result` blocks that thread.
            if (Task.Run<bool>(async () => await appHelper.GetIsResourceOwnerFlowAsync()).Result)
            {
                // This resolves the concrete `Client`. `RegisterApi4Wrapper` registered that same
                // instance for `IClient`, so the change is also seen through `IClient`.
                container.Resolve<Client>().SetClientToResourceId();
            }
            // When the flow check returns false, the container is returned unchanged.
            return container;
        }

        /// <summary>
        /// Registers the API wrapper services, including the caching layers stacked around several
        /// of them.
        /// </summary>
        private static IWindsorContainer RegisterApi4Wrapper(this IWindsorContainer container,
            ServiceOptions serviceOptions, IConfigurationHelper configurationHelper)
        {
            // For `ISettingsService`, `IUsersService` and `IBackupClientsService`, the first
            // registration is the default Windsor hands out. A later registration of the same
            // service can be injected into an earlier one that depends on that interface, so
            // reordering these entries changes which layer callers get. Each `DefaultCache`
            // receives its `TimeSpan` through `DependsOn`, for example 24 hours for root folders
            // and 30 seconds for user storage. `SyncPolicy` uses `NullCache`, which is given no
            // `TimeSpan`.
            return container.Register(
                Component
                    .For<IClient, Client>()
                    .Instance(Client.GetClient(configurationHelper)),
                Component
                    .For<ITokenStore>()
                    .ImplementedBy<DbTokenStore>(),
                Component
                    .For<IIdentityService>()
                    .ImplementedBy<IdentityService>(),
                Component
                    .For<ServiceOptions>()
                    .Instance(serviceOptions),
                Component
                    .For<IInternalClientService>()
                    .ImplementedBy<InternalClientService>(),
                Component
                    .For<IFilesService>()
                    .ImplementedBy<FilesService>(),
                Component
                    .For<IUploadService>()
                    .ImplementedBy<UploadService>(),
                Component
                    .For<ICache<IEnumerable<RootFolder>>>()
                    .ImplementedBy<DefaultCache<IEnumerable<RootFolder>>>()
                    .DependsOn(Dependency.OnValue<TimeSpan>(TimeSpan.FromHours(24))),
                Component
                    .For<ICache<UserStorage>>()
                    .ImplementedBy<DefaultCache<UserStorage>>()
                    .DependsOn(Dependency.OnValue<TimeSpan>(TimeSpan.FromSeconds(30))),
                Component
                    .For<ICache<Subscription>>()
                    .ImplementedBy<DefaultCache<Subscription>>()
                    .DependsOn(Dependency.OnValue<TimeSpan>(TimeSpan.FromSeconds(30))),
                Component
                    .For<ICache<WebUrls>>()
                    .ImplementedBy<DefaultCache<WebUrls>>()
                    .DependsOn(Dependency.OnValue<TimeSpan>(TimeSpan.FromHours(24))),
                Component
                    .For<ISettingsService>()
                    .ImplementedBy<CachingSettingsService>(),
                Component
                    .For<ISettingsService>()
                    .ImplementedBy<SettingsService>(),
                Component
                    .For<ICache<User>>()
                    .ImplementedBy<DefaultCache<User>>()
                    .DependsOn(Dependency.OnValue<TimeSpan>(TimeSpan.FromSeconds(30))),
                Component
                    .For<IUsersService>()
                    .ImplementedBy<UsersServiceWrapper>(),
                Component
                    .For<IUsersService>()
                    .ImplementedBy<CachingUsersService>(),
                Component
                    .For<IUsersService>()
                    .ImplementedBy<UsersService>(),
                Component
                    .For<ICache<BackupPolicy>>()
                    .ImplementedBy<DefaultCache<BackupPolicy>>()
                    .DependsOn(Dependency.OnValue<TimeSpan>(TimeSpan.FromHours(24))),
                Component
                    .For<ICache<SyncPolicy>>()
                    .ImplementedBy<NullCache<SyncPolicy>>(),
                Component
                    .For<IBackupClientsService>()
                    .ImplementedBy<CachingBackupClientsService>(),
                Component
                    .For<IBackupClientsService>()
                    .ImplementedBy<PolicyComplementBackupClientsService>(),
                Component
                    .For<IBackupClientsService>()
                    .ImplementedBy<BackupClientsService>()
               );
        }

        /// <summary>
        /// Registers the core managers and the real-time backup watcher, all with the default
        /// singleton lifestyle.
        /// </summary>
        private static IWindsorContainer RegisterCore(this IWindsorContainer container)
        {
            // Each interface has one implementation here, so no registration order matters within
            // this group.
            return container.Register(
                Component.For<IUploadManager>()
                    .ImplementedBy<UploadManager>(),
                Component.For<IBackupManager>()
                    .ImplementedBy<BackupManager>(),
                Component.For<IDeleteManager>()
                    .ImplementedBy<DeleteManager>(),
                Component.For<IUpdateManager>()
                    .ImplementedBy<UpdateManager>(),
                Component.For<IRealTimeBackupWatcher>()
                    .ImplementedBy<RealTimeBackupWatcher>());
        }

        /// <summary>
        /// Registers the data access objects, most of them also under `IDaoBase`.
        /// </summary>
        private static IWindsorContainer RegisterDao(this IWindsorContainer container)
        {
            // Because each DAO is also registered as `IDaoBase`, resolving all `IDaoBase`
            // components gathers them. `CachingUploadQueueDao` is registered only as
            // `IUploadQueueDao`, so it is not among them. Being listed first, it is the default
            // `IUploadQueueDao`, built with a 60-second `TimeSpan`, while `UploadQueueDao` stays
            // available behind it and under `IDaoBase`.
            return container.Register(
                Component.For<IAppSettingDao, IDaoBase>()
                    .ImplementedBy<AppSettingDao>(),
                Component.For<IBackupSetDao, IDaoBase>()
                    .ImplementedBy<BackupSetDao>(),
                Component.For<IBlackListDao, IDaoBase>()
                    .ImplementedBy<BlackListDao>(),
                Component.For<IDesertedFileListDao, IDaoBase>()
                    .ImplementedBy<DesertedFileListDao>(),
                Component.For<IRestoreQueueDao, IDaoBase>()
                    .ImplementedBy<RestoreQueueDao>(),
                Component.For<ITransferHistoryDao, IDaoBase>()
                    .ImplementedBy<TransferHistoryDao>(),
                Component.For<IResumableUploadDao, IDaoBase>()
                    .ImplementedBy<ResumableUploadDao>(),
                Component.For<IUploadQueueDao>()
                    .ImplementedBy<CachingUploadQueueDao>()
                    .DependsOn(Dependency.OnValue<TimeSpan>(TimeSpan.FromSeconds(60))),
                Component.For<IUploadQueueDao, IDaoBase>()
                    .ImplementedBy<UploadQueueDao>()
                   );
        }
    }
}
