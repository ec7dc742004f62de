/*
 * Runs the WPF application's startup and shutdown: OnStartup loads the branded configuration, and
 * in background-backup mode it runs one quick backup and exits. Otherwise it registers components
 * in the container, enforces a single instance, configures culture and logging, checks for
 * updates, prepares database, proxy and host settings, starts the scheduler and message watchers,
 * and shows the login, setup wizard or main window. Message-bus callbacks run on the UI dispatcher
 * through m_Fiber. The static m_ApplicationIsShuttingDown flag, set by ExitApplication, lets later
 * steps see that an update dialog already ended the application. Container resolves need
 * InstallComponents to have run first.
 */
using log4net;
using Mellera.OnlineBackup.BaseResources;
using Quartz;
using Retlang.Fibers;
using Mellera.Api4.Wrapper.Configuration;
using Mellera.Api4.Wrapper.Extensions;
using Mellera.Api4.Wrapper.Services;
using Mellera.OnlineBackup.CommonUI.Helpers;
using Mellera.OnlineBackup.CommonUI.Managers;
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.Common.Helpers;
using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.Common.Ioc;
using Mellera.OnlineBackup.Common.Messaging.Messages;
using Mellera.OnlineBackup.CommonUI.Messaging;
using OnlineBackupApplicationHelper = Mellera.OnlineBackup.Common.Helpers.ApplicationHelper;
using Mellera.OnlineBackup.Common.Messaging;
using Mellera.OnlineBackup.CommonUI.Messaging.Messages;
using Mellera.OnlineBackup.UI.Managers;
using Mellera.OnlineBackup.UI.Managers.Impl;
using Mellera.OnlineBackup.UI.Views;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Transactions;
using System.Net;
using Castle.Windsor;
using Mellera.OnlineBackup.UI.Entities;
using System.Threading.Tasks;

namespace Mellera.OnlineBackup.UI
{
    public partial class App
    {
        #region Members

        /// <summary>
        /// Sent as the product name in the user agent built both for the registered service options
        /// and for background backups.
        /// </summary>
        public static readonly string PRODUCTNAME = "MelleraOnlineBackup";
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// A WPF process has no console, so background mode allocates one to make DoQuickBackup's
        /// Console.WriteLine output visible.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern Boolean AllocConsole();

        /// <summary>
        /// Several methods read this field directly instead of the property; they rely on OnStartup
        /// having read the property at the IsDeveloperMode assignment, which populates it.
        /// </summary>
        private IApplicationHelper m_ApplicationHelper;
        private IApplicationHelper ApplicationHelper
        {
            get
            {
                if (m_ApplicationHelper == null)
                {
                    // Resolved lazily, so the first read must come after InstallComponents has
                    // registered the container's components.
                    m_ApplicationHelper = Container.Instance.Resolve<IApplicationHelper>();
                }

                return m_ApplicationHelper;
            }
        }
        private IConfigurationHelper m_ConfigurationHelper;
        private IConfigurationHelper ConfigurationHelper
        {
            get => m_ConfigurationHelper;
            // Loading the wrapper in the setter keeps ConfigurationHelperWrapper on the same
            // instance as this class; OnStartup assigns it once, from the branding argument.
            set
            {
                m_ConfigurationHelper = value;
                ConfigurationHelperWrapper.Load(m_ConfigurationHelper);
            }
        }

        /// <summary>
        /// Dispatcher-backed fiber, started in OnStartup before StartWatchers subscribes shutdown
        /// and update messages to it, so those handlers run on the UI thread.
        /// </summary>
        private IFiber m_Fiber;

        /// <summary>
        /// Static because ExitApplication is static; it is checked after the startup update check
        /// and after an update notification, so no further work happens once shutdown has begun.
        /// </summary>
        private static bool m_ApplicationIsShuttingDown = false;

        #endregion

        #region Methods

        protected async override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Enable HTTP TLS1.2 
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // The fiber must be started before StartWatchers subscribes to it.
            m_Fiber = new DispatcherFiber(Current.Dispatcher);
            m_Fiber.Start();

            string branding = AppHelper.GetBranding(e.Args);
            // Configuration comes first: background mode, InstallComponents and the process checks
            // all read it.
            ConfigurationHelper = new ConfigurationHelper(branding);

            // Background mode skips InstallComponents; BackgroundBackup is initialised with the
            // configuration directly, and the process exits whether or not a backup ran.
            if (AppHelper.GetIsBackgroundBackup(e.Args))
            {
                // In background backup mode, just run quick backup unless one is already running
                if (!BackgroundBackup.IsBackgroundBackupProcessRunning(Process.GetCurrentProcess(), ConfigurationHelper))
                {
                    AllocConsole();
                    await DoQuickBackup();
                }
                ExitApplication();
                return;
            }

            // Must precede every Container resolve below, including the lazy ApplicationHelper
            // property.
            InstallComponents();

            // Check if app is already running
            if (AppHelper.IsProcessRunning(Process.GetCurrentProcess(), ConfigurationHelper))
            {
                // A running background backup gets an error dialog; otherwise the running
                // instance's main window or setup wizard, whichever is open, is brought forward,
                // and this instance exits.
                if (BackgroundBackup.IsBackgroundBackupProcessRunning(Process.GetCurrentProcess(), ConfigurationHelper))
                {
                    System.Windows.MessageBox.Show(
                        PhraseHelper.ErrorMsg_General_BackgroundBackupRunning_Message,
                        PhraseHelper.ErrorMsg_Title,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
                else
                {
                    AppHelper.BringWindowToFront(PhraseHelper.MainWindow_Title);
                    AppHelper.BringWindowToFront(PhraseHelper.SetupWizard_Title);
                }
                ExitApplication();

                return;
            }

            string lang = AppHelper.GetLanguage(e.Args);

            ApplicationHelper.IsDeveloperMode = AppHelper.GetIsDeveloperMode(e.Args);
            ApplicationHelper.IsAutostart = AppHelper.GetIsAutostart(e.Args);

            ApplicationHelper.SetCulture(lang);

            AppHelper.ConfigureLogging("mainlog", ApplicationHelper);
            logger.InfoFormat("Entering application v{0}", OnlineBackupApplicationHelper.GetCurrentVersion());

            // If an update dialog led to ExitApplication, the flag is set and startup stops here
            // instead of touching the disposed container.
            await CheckForUpdate();
            if (m_ApplicationIsShuttingDown)
                return;

            using (var cancellationtokenSource = new CancellationTokenSource())
            {
                var cancellationToken = cancellationtokenSource.Token;

                // The database is updated before any stored setting below is read from it.
                await Container.Instance.Resolve<DatabaseHelper>().UpdateDatabaseAsync(cancellationToken);
                // Proxy settings are applied before the network calls made later in startup.
                ProxyHelper.ApplySettings(await ApplicationHelper.GetProxySettingsAsync(cancellationToken));

                // Set default promotion host
                string promotionHostname = await ApplicationHelper.GetHostnameAsync(cancellationToken);
                // The default service BaseUri is replaced only when a hostname is stored.
                if (promotionHostname != null)
                {
                    Container.Instance.Resolve<ServiceOptions>().BaseUri = new Uri(promotionHostname);
                }

                // Set Wrapper log level
                if (await m_ApplicationHelper.GetDebugModeAsync(cancellationToken))
                {
                    AppHelper.UpdateLoggerRootLevel(true, m_ApplicationHelper);
                }

                // Start watcher threads
                await StartWatchers(cancellationToken);

                // Launch App
                await LaunchApp(cancellationToken);
            }
        }

        /// <summary>
        /// Only raises the stored version: app 2.1 against stored 2.0 writes 2.1, while stored 2.2
        /// is left as is.
        /// </summary>
        private async Task SetDatabaseVersionMark(CancellationToken cancellationToken)
        {
            Version appVersion = OnlineBackupApplicationHelper.GetCurrentVersion();
            if (appVersion > await ApplicationHelper.GetDatabaseVersionAsync(cancellationToken))
            {
                await ApplicationHelper.SetDatabaseVersionAsync(appVersion, cancellationToken);
            }
        }

        public static void InstallNewVersion(String path, bool isMandatory)
        {
            // On the mandatory path the finally block exits the application in every case, whether
            // the installer starts, the user cancels, or an exception is logged.
            if (isMandatory)
            {
                try
                {
                    if (System.Windows.MessageBox.Show(
                        PhraseHelper.Dialog_UpdateAvailable_MandatoryUpdate_Message,
                        PhraseHelper.Dialog_UpdateAvailable_Header,
                        MessageBoxButton.OKCancel,
                        MessageBoxImage.Asterisk) != MessageBoxResult.OK)
                    {
                        // Cancelling the first dialog asks for confirmation; answering No falls
                        // through and installs anyway.
                        if (System.Windows.MessageBox.Show(
                            PhraseHelper.Dialog_UpdateAvailable_CancelMandatoryUpdate_Message,
                            PhraseHelper.Dialog_UpdateAvailable_Header,
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                        {
                            logger.Info("User canceled update.");
                            // This return still runs the finally block, so declining a mandatory
                            // update closes the application.
                            return;
                        }
                    }

                    logger.Debug("Disposing resources to be prepared for comming application restart.");
                    // The container is disposed before the installer starts; ExitApplication
                    // disposes it again afterwards.
                    Container.Dispose();

                    logger.Info("Starting up installation process.");
                    System.Diagnostics.Process.Start(path);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
                finally
                {
                    ExitApplication();
                }
            }
            else
            {
                // Declining an optional update returns with the application still running, which
                // lets OnProgramUpdateFound restart the update manager.
                if(System.Windows.MessageBox.Show(
                    PhraseHelper.Dialog_UpdateAvailable_OptionalUpdate_Message,
                    PhraseHelper.Dialog_UpdateAvailable_Header,
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                {
                    logger.Debug("Disposing resources to be prepared for comming application restart.");
                    Container.Dispose();

                    logger.Info("Starting up installation process.");
                    System.Diagnostics.Process.Start(path);
                    ExitApplication();
                }
            }
        }

        internal static void RestartApp()
        {
            // The mutex is released before the new copy starts, which is started with no
            // arguments, so branding, language and mode flags are not passed on.
            AppHelper.ReleaseMutex();
            Process.Start(Process.GetCurrentProcess().MainModule.FileName, "");
            ExitApplication();
        }

        internal static void ExitApplication()
        {
            try
            {
                logger.Info("Application shutdown!");
                // Set first so callers see shutdown even when disposal or Shutdown throws; in that
                // case the process is ended with Environment.Exit(0).
                m_ApplicationIsShuttingDown = true;
                Container.Dispose();
                Application.Current.Shutdown();
            }
            catch
            {
                Environment.Exit(0);
            }
        }

        private async Task LaunchApp(CancellationToken cancellationToken)
        {
            var win = Container.Instance.Resolve<MainWindow>();
            this.MainWindow = win;

            // Login is needed when either the stored token or the hostname is missing; the dialog
            // is prefilled with the stored username, or empty when none is stored.
            if (!await HasToken(cancellationToken))
            {
                var username = await m_ApplicationHelper.GetUsernameAsync(cancellationToken) ?? string.Empty;
                var result = await Container.Resolve<IWindowManager>().ShowLoginDialog(null, username, cancellationToken);
                // Any result other than true, including null from closing the dialog, ends the
                // application.
                if (result != true)
                {
                    ExitApplication();
                    return;
                }
            }

            if (await HasRestoreItemsInQueue(cancellationToken))
            {
                ApplicationHelper.StartRestoreClient();
            }

            // Stays null when a backup set already exists and becomes the wizard's result
            // otherwise, so true means setup just finished.
            bool? dialogResult = null;
            if (!await HasValidConfiguration(cancellationToken))
            {
                dialogResult = await ShowSetupWizardAsync(cancellationToken);
                // Null or false from the wizard both count as cancellation.
                if((dialogResult ?? false) != true)
                {
                    // Avbruten setup innebär att hela programmet avslutas
                    ExitApplication();
                    return;
                }
            }
            
            
            if(dialogResult != false)
            {
                // The license header is set only when the backup set exists and its license id is
                // neither null nor Guid.Empty.
                var licenseId = (await ApplicationHelper.GetBackupSetAsync(cancellationToken))?.LicenseId;
                if (licenseId != null)
                {
                    if (licenseId != Guid.Empty)
                    {
                        Container.Instance.Resolve<ServiceOptions>().SetLicenseHeader(licenseId.Value);
                    }
                }

                // Only right after the setup wizard is OpenWindow called before showing the
                // window.
                if (dialogResult ?? false)
                {
                    win.OpenWindow();
                }

                win.Show();

                // An autostart launch shows the window and then sends it straight to the tray.
                if (m_ApplicationHelper.IsAutostart)
                {
                    win.MinimizeToTray();
                }
            }
            else
            {
                ExitApplication();
            }
        }

        private async Task DoQuickBackup(CancellationToken cancellationToken=default(CancellationToken))
        {
            try
            {
                UserAgent userAgent = new UserAgent
                {
                    ProductName = App.PRODUCTNAME,
                    Version = OnlineBackupApplicationHelper.GetCurrentVersion(),
                    OperatingSystem = Environment.OSVersion.VersionString,
                    IsArchitectureX64 = Environment.Is64BitOperatingSystem,
                    Branding = ConfigurationHelper.Branding
                };
                // Initialize must finish before Run; the using block disposes the backup object
                // afterwards.
                using (var backgroundBackup = new BackgroundBackup())
                {
                    await backgroundBackup.Initialize(ConfigurationHelper, userAgent, cancellationToken);
                    backgroundBackup.Run();
                    return;
                }
            }
            catch (Exception ex)
            {
                // Errors go to the console allocated in OnStartup, and the caller exits anyway.
                Console.WriteLine(ex);
                return;
            }
        }

        private async Task<bool> HasToken(CancellationToken cancellationToken)
        {
            var token = await Container.Resolve<ITokenStore>().GetAsync();
            string hostname = await m_ApplicationHelper.GetHostnameAsync(cancellationToken);
            // Both the stored token and the stored hostname are required; either being null means
            // login is needed.
            return token != null && hostname != null;
        }

        private async Task<bool> HasValidConfiguration(CancellationToken cancellationToken)
        {
            return (await m_ApplicationHelper.GetBackupSetAsync(cancellationToken)) != null;
        }

        private async Task<bool> HasRestoreItemsInQueue(CancellationToken cancellationToken)
        {
            bool result = false;
            try
            {
                // Async flow is enabled so the ambient transaction follows the await of
                // CountAsync.
                using (var ts = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                {
                    int queueCount = await Container.Resolve<IRestoreQueueDao>().CountAsync(cancellationToken);
                    result = queueCount > 0;
                }
            }
            catch(Exception ex)
            {
                // Any failure is logged and treated as an empty queue, so startup continues
                // without starting the restore client.
                logger.Error(ex);
            }
            return result;
        }

        private static async Task<bool?> ShowSetupWizardAsync(CancellationToken cancellationToken)
        {
            SetupWizard wizard = Container.Instance.Resolve<SetupWizard>();

            // View model data is loaded before the modal dialog opens, so the wizard starts filled
            // in.
            await wizard.ViewModel.LoadViewModelDataAsync(cancellationToken);

            wizard.Topmost = true;

            // Returns ShowDialog's true, false or null unchanged; LaunchApp treats anything but
            // true as cancellation.
            return wizard.ShowDialog();
        }

        private async Task CheckForUpdate()
        {
            try
            {
                // A separate UpdateManager is built here, not the registered one, because this
                // check runs before the container's update manager is started.
                IUpdateManager updateManager = new UpdateManager(null, null, ApplicationHelper, ConfigurationHelper);

                IUpdateVersion latestVersion = await updateManager.CheckForUpdateAsync();
                if (latestVersion != null)
                {
                    InstallNewVersion(UpdateManager.GetInstallationFileFullName(), latestVersion.IsMandatory);
                    return;
                }

                logger.Info("No update was found.");
            }
            catch (Exception ex)
            {
                // A failed check is only logged, and startup continues.
                logger.Error("Initial update check failed!", ex);
            }
        }

        private void InstallComponents()
        {
            IWindsorContainer container = Container.Instance;

            // The user agent is built from the same values as in DoQuickBackup, including the
            // branding from ConfigurationHelper, which therefore must be set before this runs.
            ServiceOptions serviceOptions = new ServiceOptions
            {
                UserAgent = new UserAgent
                {
                    ProductName = App.PRODUCTNAME,
                    Version = OnlineBackupApplicationHelper.GetCurrentVersion(),
                    OperatingSystem = Environment.OSVersion.VersionString,
                    IsArchitectureX64 = Environment.Is64BitOperatingSystem,
                    Branding = ConfigurationHelper.Branding
                }
            };

            DependencyInjection.RegisterOnlineBackup(container, serviceOptions, ConfigurationHelper);
        }

        private async Task StartWatchers(CancellationToken cancellationToken)
        {
            var scheduler = Container.Instance.Resolve<IScheduler>();
            // Pausing all triggers before Start means the scheduler runs with no jobs firing until
            // something resumes them.
            await scheduler.PauseAll(cancellationToken);
            await scheduler.Start(cancellationToken);

            IUiMessageBus bridge = Container.Resolve<IUiMessageBus>();
            bridge.OnShutdown.Subscribe(m_Fiber, OnShutdownEvent);
            bridge.OnProgramUpdateFound.Subscribe(m_Fiber, OnProgramUpdateFound);

            var updateManager = Container.Resolve<IUpdateManager>();
            await updateManager.StartAsync(cancellationToken);

            // The port is "14" followed by the configured value: a ShutdownPort of 321 gives
            // "14321", which becomes 14321.
            int shutdownPort = Convert.ToInt32("14" + ConfigurationHelper.ShutdownPort);
            Container.Instance.Resolve<IShutdownManager>().Start(0, shutdownPort);
        }


        private async void OnProgramUpdateFound(ProgramUpdateFoundMessage msg)
        {
            // The dialog may end the application; otherwise, after an optional update is declined,
            // the update manager is started again so later updates are still reported.
            InstallNewVersion(UpdateManager.GetInstallationFileFullName(), msg.IsMandatory);
            if (!m_ApplicationIsShuttingDown)
            {
                await Container.Instance.Resolve<IUpdateManager>().StartAsync();
            }
        }

        private void OnShutdownEvent(EmptyMessage msg)
        {
            logger.Info("Shuting down application due to shutdown event.");
            ExitApplication();
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            logger.Fatal(e.Exception);
            // Marking the exception handled stops WPF's default crash, so the fatal message box is
            // shown and then the application exits cleanly.
            e.Handled = true;

            System.Windows.MessageBox.Show(
                PhraseHelper.ErrorMsg_General_FatalError_Message,
                PhraseHelper.ErrorMsg_Title,
                MessageBoxButton.OK,
                MessageBoxImage.Error);

            logger.Info("Exiting application due to unhandled exception.");

            ExitApplication();
        }

        #endregion
    }
}
