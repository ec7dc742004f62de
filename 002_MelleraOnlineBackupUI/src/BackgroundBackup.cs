/*
 * Runs one unattended backup pass. Initialize registers services in the shared Castle container,
 * applies proxy settings, resolves the backup and upload helpers and adds file and console log
 * appenders. Run then builds the upload queue and uploads it, each on a pool thread while the
 * calling thread blocks, so Initialize must finish first. IsBackgroundBackupProcessRunning detects
 * another background pass for the same user through a named system mutex. Dispose or the finalizer
 * cancel a running pass and ask the upload manager to stop.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Castle.MicroKernel.Registration;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;
using Mellera.Api4.Wrapper.Configuration;
using Mellera.Api4.Wrapper.Services;
using Mellera.Api4.Wrapper.Services.Impl;
using Mellera.OnlineBackup.BaseResources;
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.Common.Data;
using Mellera.OnlineBackup.Common.Dao.Impl;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Helpers;
using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.Common.Ioc;
using Mellera.OnlineBackup.Common.Utils;
using Mellera.OnlineBackup.Core.Helpers;
using Mellera.OnlineBackup.Core.Managers;
using Mellera.OnlineBackup.Core.Managers.Impl;
using Mellera.OnlineBackup.CommonUI.Helpers;

namespace Mellera.OnlineBackup.UI
{
    class BackgroundBackup : IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static so the mutex object stays referenced, and its ownership held, for the life of the
        /// process; each call to IsBackgroundBackupProcessRunning overwrites it.
        /// </summary>
        private static Mutex InstanceMutex;

        IConfigurationHelper m_ConfigurationHelper = null;

        BackupHelper m_BackupHelper = null;
        IUploadManager m_UploadManager = null;
        /// <summary>
        /// Non-null only while Run is inside its using block, so Cleanup can cancel an in-flight
        /// pass from Dispose or the finalizer.
        /// </summary>
        CancellationTokenSource m_CancellationTokenSource = null;

        /// <summary>
        /// Registration must come first because every Resolve below depends on it. Logging is
        /// configured last, so messages written before that do not reach backgroundbackup.log.
        /// </summary>
        internal async Task Initialize(IConfigurationHelper configurationHelper, UserAgent userAgent, CancellationToken cancellationToken)
        {
            m_ConfigurationHelper = configurationHelper;

            await RegisterComponents(configurationHelper, userAgent, cancellationToken);

            var applicationHelper = Container.Resolve<IApplicationHelper>();
            
            ProxyHelper.ApplySettings(await applicationHelper.GetProxySettingsAsync(cancellationToken));

            m_BackupHelper = Container.Resolve<BackupHelper>();
            m_UploadManager = Container.Resolve<IUploadManager>();
            ConfigureLogging(applicationHelper);
        }

        internal void Run()
        {
            // Guards against Run being called without a completed Initialize.
            if (m_BackupHelper == null)
                throw new ArgumentNullException("m_BackupHelper");

            if (m_UploadManager == null)
                throw new ArgumentNullException("m_UploadManager");

            try
            {
                Logger.Info("Background backup started...");

                // Returns without building or uploading anything when AppHelper reports the
                // application already running for this configuration.
                if (AppHelper.IsProcessRunning(Process.GetCurrentProcess(), m_ConfigurationHelper))
                {
                    Logger.Info($"Application is already running. Aborting Background backup..");
                    return;
                }

                // The using block disposes the source when the pass ends, and the finally block
                // then clears the field so Cleanup does not cancel a disposed source.
                using (m_CancellationTokenSource = new CancellationTokenSource())
                {
                    var cancellationToken = m_CancellationTokenSource.Token;

                    Logger.Info("Starting to build queues..");

                    // The queue must be complete before DoWork drains it. Wait blocks until the
                    // task ends; if the token is cancelled it throws OperationCanceledException,
                    // and any fault in the task surfaces as AggregateException, both handled by
                    // the catch below.
                    Task.Run(async () =>
                    {
                        await m_BackupHelper.BuildUploadQueueAsync(cancellationToken);
                    }).Wait(cancellationToken);

                    Logger.Info("Queues was build successfuly.");
                    Logger.Info("Starting to upload queue...");

                    // DoWork receives no token, so cancellation only ends this wait; stopping the
                    // upload itself relies on StopAsync in Cleanup.
                    Task.Run(async () =>
                    {
                        await m_UploadManager.DoWork();
                    }).Wait(cancellationToken);

                    Logger.Info("Queue was successfuly worked through.");
                    Logger.Info("Background backup finished!");
                }
            }
            catch (Exception exc)
            {
                // Failures are logged and swallowed, so Run always returns normally to its caller.
                Logger.Error("Background backup failed!", exc);
            }
            finally
            {
                m_CancellationTokenSource = null;
            }
        }

        /// <summary>
        /// Returns true when another holder of the mutex exists or it cannot be opened, false when
        /// this call created it. Example: process "Backup", product "Online Backup", user "user1"
        /// gives "Global\Backup/OnlineBackup_backgroundbackup/user1" once spaces are removed. The
        /// Global prefix makes the name visible across sessions.
        /// </summary>
        internal static bool IsBackgroundBackupProcessRunning(Process thisProc, IConfigurationHelper configurationHelper)
        {
            bool createdNew = false;
            try
            {
                string mutexName = $@"Global\{thisProc.ProcessName}/{configurationHelper.FullProductName}_backgroundbackup/{Environment.UserName}".Replace(" ", string.Empty);
                Logger.Info($"Mutex name: {mutexName}");

                // With initiallyOwned true, the calling thread owns the mutex only when createdNew
                // comes back true.
                InstanceMutex = new Mutex(true, mutexName, out createdNew);

                if (!createdNew)
                    return true;

                // Keeps the mutex reachable so it is not collected and released while the pass
                // runs.
                GC.KeepAlive(InstanceMutex);
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                // Mutex has been created by an administrator
                return true;
            }
        }

        private static void ConfigureLogging(IApplicationHelper applicationHelper)
        {
            //Setup log4net to output to file            
            var hierarchy = (Hierarchy)LogManager.GetRepository();

            // Composite mode rolls the file both by month (yyyyMM pattern) and by size at 900MB.
            // PreserveLogFileNameExtension keeps ".log" at the end of rolled file names, and the
            // Info threshold drops Debug messages.
            var syncAppender = new RollingFileAppender
            {
                Name = "SyncRollingFileAppender",
                RollingStyle = RollingFileAppender.RollingMode.Composite,
                Encoding = System.Text.Encoding.UTF8,
                File = System.IO.Path.Combine(applicationHelper.GetLocalAppDataDirectory(), "backgroundbackup.log"),
                DatePattern = "yyyyMM",
                MaxSizeRollBackups = 0,
                MaximumFileSize = "900MB",
                PreserveLogFileNameExtension = true,
                Layout = new PatternLayout("%date  [%thread]\t[%5level] [%type -> %method] - %message%newline"),
                Threshold = Level.Info
            };
            // log4net applies the property values only once ActivateOptions is called.
            syncAppender.ActivateOptions();
            hierarchy.Root.AddAppender(syncAppender);

            // Echoes bare Info-and-above messages to the console alongside the file.
            var uiAppender = new ConsoleAppender
            {
                Layout = new PatternLayout("%message%newline"),
                Threshold = Level.Info
            };
            uiAppender.ActivateOptions();
            hierarchy.Root.AddAppender(uiAppender);

            // Marks the repository configured and notifies loggers; each call adds another pair of
            // appenders, so this should run once per process.
            hierarchy.Configured = true;
            hierarchy.RaiseConfigurationChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Components without a lifestyle use Windsor's default singleton, while BackupJob is
        /// transient. Instance registrations hand out the exact objects passed in. For
        /// IBackupClientsService the first registration, PolicyComplementBackupClientsService, is
        /// the default on a plain resolve.
        /// </summary>
        private static async Task RegisterComponents(IConfigurationHelper configurationHelper, UserAgent userAgent, CancellationToken cancellationToken)
        {
            var serviceOptions = new ServiceOptions
            {
                UserAgent = userAgent
            };
            Container.Instance.Register
            (
                Component.For<IAppSettingDao, IDaoBase>().ImplementedBy<AppSettingDao>(),
                Component.For<IBackupSetDao, IDaoBase>().ImplementedBy<BackupSetDao>(),
                Component.For<IBlackListDao, IDaoBase>().ImplementedBy<BlackListDao>(),
                Component.For<IDesertedFileListDao, IDaoBase>().ImplementedBy<DesertedFileListDao>(),
                Component.For<ITransferHistoryDao, IDaoBase>().ImplementedBy<TransferHistoryDao>(),
                Component.For<IResumableUploadDao, IDaoBase>().ImplementedBy<ResumableUploadDao>(),
                Component.For<IUploadQueueDao, IDaoBase>().ImplementedBy<UploadQueueDao>(),
                Component.For<IUploadManager>().ImplementedBy<UploadManager>(),
                Component.For<IBackupManager>().ImplementedBy<BackupManager>(),
                Component.For<IConnectionManager>().ImplementedBy<ConnectionManager>(),
                Component.For<IApplicationHelper>().ImplementedBy<ApplicationHelper>(),
                Component.For<IConfigurationHelper>().Instance(configurationHelper),
                Component.For<BackupHelper>().ImplementedBy<BackupHelper>(),
                Component.For<IScheduler>().UsingFactoryMethod(() =>
                {
                    //Create and init scheduler
                    IScheduler scheduler = StdSchedulerFactory.GetDefaultScheduler().Result;

                    // Jobs are created through the container, so they receive their dependencies
                    // from these registrations.
                    scheduler.JobFactory = new IocJobFactory(Container.Instance);

                    return scheduler;

                })
                .OnDestroy((s) =>
                {
                    // Runs when the container releases the scheduler.
                    s.Shutdown();
                }),
                Component.For<IBackupJob>().ImplementedBy<BackupJob>().LifeStyle.Transient,
                Component.For<IClient>().Instance(Client.GetClient(configurationHelper)),
                Component.For<ITokenStore>().ImplementedBy<DbTokenStore>(),
                Component.For<IIdentityService>().ImplementedBy<IdentityService>(),
                Component.For<ServiceOptions>().Instance(serviceOptions),
                Component.For<IInternalClientService>().ImplementedBy<InternalClientService>(),
                Component.For<IFilesService>().ImplementedBy<FilesService>(),
                Component.For<IUploadService>().ImplementedBy<UploadService>(),
                Component.For<ISettingsService>().ImplementedBy<SettingsService>(),
                Component.For<IUsersService>().ImplementedBy<UsersService>(),
                Component.For<IBackupClientsService>().ImplementedBy<PolicyComplementBackupClientsService>(),
                Component.For<IBackupClientsService>().ImplementedBy<BackupClientsService>()
            );

            // Resolving here works because registration has just completed.
            var applicationHelper = Container.Instance.Resolve<IApplicationHelper>();

            var hostname = await applicationHelper.GetHostnameAsync(cancellationToken);
            // ServiceOptions is the singleton registered above, so services resolved afterwards
            // see this BaseUri; when the hostname is null the default BaseUri is kept.
            if (hostname != null) Container.Instance.Resolve<ServiceOptions>().BaseUri = new Uri(hostname);
        }

        /// <summary>
        /// Runs Cleanup only when Dispose was never called, since Dispose suppresses finalization.
        /// </summary>
        ~BackgroundBackup()
        {
            Cleanup();
        }

        /// <summary>
        /// Cancels Run's token if a pass is active, then blocks until the upload manager stops.
        /// Every exception is swallowed, including the one raised when Initialize never set
        /// m_UploadManager.
        /// </summary>
        private void Cleanup()
        {
            try
            {
                m_CancellationTokenSource?.Cancel();
                Task.Run(async () => await m_UploadManager.StopAsync()).Wait();

            }
            catch { }
        }

        bool m_Disposed = false;

        private bool Disposed
        {
            // Synchronized locks on this instance, the same lock Dispose takes.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return m_Disposed; }
        }

        /// <summary>
        /// The flag makes Cleanup run once even when Dispose is called repeatedly or from several
        /// threads.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Dispose()
        {
            if (m_Disposed == false)
            {
                Cleanup();

                m_Disposed = true;

                // Stops the finalizer from running Cleanup a second time.
                GC.SuppressFinalize(this);
            }
        }
    }
}
