using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using System.Windows;
using System.Windows.Threading;

using Castle.Windsor;
using log4net;

using Mellera.Api4.Wrapper.Configuration;
using Mellera.Api4.Wrapper.Extensions;
using Mellera.Api4.Wrapper.Services;
using Mellera.OnlineBackup.BaseResources;
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.Common.Helpers;
using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.Common.Ioc;
using Mellera.OnlineBackup.CommonUI.Helpers;
using Mellera.OnlineBackup.RestoreUI.Managers;
using OnlineBackupApplicationHelper = Mellera.OnlineBackup.Common.Helpers.ApplicationHelper;

namespace Mellera.OnlineBackup.RestoreUI
{
	/// <summary>
	/// The restore client, started by the main app (IApplicationHelper.StartRestoreClient) with the
	/// same /b= (branding) and /l= (language) arguments. It shares the main app's settings
	/// database: sign-in when there is no token, the restore wizard when the restore queue is
	/// empty, then the restore window works the queue off.
	/// </summary>
	public partial class App
	{
		public static readonly string PRODUCTNAME = "MelleraOnlineBackupRestore";
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private static bool m_ApplicationIsShuttingDown = false;

		private IConfigurationHelper m_ConfigurationHelper;
		private IApplicationHelper m_ApplicationHelper;

		/// <summary>
		/// Set by ExitApplication; the restore window then closes without asking.
		/// </summary>
		public static bool IsApplicationShuttingDown
		{
			get { return m_ApplicationIsShuttingDown; }
		}

		protected async override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);

			m_ConfigurationHelper = new ConfigurationHelper(AppHelper.GetBranding(e.Args));
			ConfigurationHelperWrapper.Load(m_ConfigurationHelper);

			// Everything below resolves from the container.
			InstallComponents();

			m_ApplicationHelper = Container.Resolve<IApplicationHelper>();
			m_ApplicationHelper.SetCulture(AppHelper.GetLanguage(e.Args));

			AppHelper.ConfigureLogging("restorelog", m_ApplicationHelper);
			logger.InfoFormat("Entering restore client v{0}", OnlineBackupApplicationHelper.GetCurrentVersion());

			CancellationToken cancellationToken = CancellationToken.None;

			await Container.Resolve<DatabaseHelper>().UpdateDatabaseAsync(cancellationToken);
			ProxyHelper.ApplySettings(await m_ApplicationHelper.GetProxySettingsAsync(cancellationToken));

			// The stored hostname is where the signed-in account's API lives.
			string hostname = await m_ApplicationHelper.GetHostnameAsync(cancellationToken);
			if (hostname != null)
			{
				Container.Resolve<ServiceOptions>().BaseUri = new Uri(hostname);
			}

			await LaunchApp(cancellationToken);
		}

		private async Task LaunchApp(CancellationToken cancellationToken)
		{
			// Made before any dialog, so a closing dialog is never the application's last window.
			var win = Container.Resolve<RestoreMainWindow>();
			MainWindow = win;

			IWindowManager windowManager = Container.Resolve<IWindowManager>();

			if (!await HasToken(cancellationToken))
			{
				string username = await m_ApplicationHelper.GetUsernameAsync(cancellationToken) ?? string.Empty;
				if (await windowManager.ShowLoginDialog(null, username, cancellationToken) != true)
				{
					ExitApplication();
					return;
				}
			}

			// Items left in the queue are restored at once; otherwise the wizard builds a new queue.
			if (!await HasRestoreItemsInQueue(cancellationToken))
			{
				if (await windowManager.ShowRestoreWizardAsync(null, cancellationToken) != true)
				{
					ExitApplication();
					return;
				}
			}

			Guid licenseId = await m_ApplicationHelper.GetRestoreLicenseIdAsync(cancellationToken);
			if (licenseId != Guid.Empty)
			{
				Container.Resolve<ServiceOptions>().SetLicenseHeader(licenseId);
			}

			// Loading the window starts the restore manager.
			win.Show();
		}

		private async Task<bool> HasToken(CancellationToken cancellationToken)
		{
			var token = await Container.Resolve<ITokenStore>().GetAsync();
			string hostname = await m_ApplicationHelper.GetHostnameAsync(cancellationToken);
			return token != null && hostname != null;
		}

		private async Task<bool> HasRestoreItemsInQueue(CancellationToken cancellationToken)
		{
			using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
			{
				int count = await Container.Resolve<IRestoreQueueDao>().CountAsync(cancellationToken);
				scope.Complete();
				return count > 0;
			}
		}

		private void InstallComponents()
		{
			IWindsorContainer container = Container.Instance;

			ServiceOptions serviceOptions = new ServiceOptions
			{
				UserAgent = new UserAgent
				{
					ProductName = PRODUCTNAME,
					Version = OnlineBackupApplicationHelper.GetCurrentVersion(),
					OperatingSystem = Environment.OSVersion.VersionString,
					IsArchitectureX64 = Environment.Is64BitOperatingSystem,
					Branding = m_ConfigurationHelper.Branding
				}
			};

			DependencyInjection.RegisterRestoreClient(container, serviceOptions, m_ConfigurationHelper);
		}

		public static void ExitApplication()
		{
			try
			{
				logger.Info("Restore client shutdown!");
				m_ApplicationIsShuttingDown = true;
				Container.Dispose();
				Current.Shutdown();
			}
			catch
			{
				Environment.Exit(0);
			}
		}

		/// <summary>
		/// Starts the main app again, which the setup wizard's restore branch closed; a running one
		/// is brought forward by its single-instance check.
		/// </summary>
		protected override void OnExit(ExitEventArgs e)
		{
			try
			{
				m_ApplicationHelper?.StartMainClient();
			}
			catch (Exception ex)
			{
				logger.Error("Could not start the main client.", ex);
			}
			base.OnExit(e);
		}

		private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			logger.Fatal(e.Exception);
			e.Handled = true;

			MessageBox.Show(
				PhraseHelper.ErrorMsg_General_FatalError_Message,
				PhraseHelper.ErrorMsg_Title,
				MessageBoxButton.OK,
				MessageBoxImage.Error);

			ExitApplication();
		}
	}
}
