using System.Windows;

using Castle.MicroKernel.Registration;
using Castle.Windsor;

using Mellera.Api4.Wrapper.Configuration;
using Mellera.Api4.Wrapper.Services;
using Mellera.Api4.Wrapper.Services.Impl;
using Mellera.OnlineBackup.BaseResources;
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.Common.Dao.Impl;
using Mellera.OnlineBackup.Common.Data;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Helpers;
using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.Common.Messaging;
using Mellera.OnlineBackup.CommonUI.Managers;
using Mellera.OnlineBackup.CommonUI.Messaging;
using Mellera.OnlineBackup.Core.Managers;
using Mellera.OnlineBackup.Core.Managers.Impl;
using Mellera.OnlineBackup.Core.Watchers;
using Mellera.OnlineBackup.Core.Watchers.Impl;
using Mellera.OnlineBackup.RestoreUI.Managers;
using Mellera.OnlineBackup.RestoreUI.Managers.Impl;

namespace Mellera.OnlineBackup.RestoreUI
{
	/// <summary>
	/// The restore client's registrations: the part of the main app's that restoring needs.
	/// Components given no lifestyle are singletons; view models and windows are transient.
	/// </summary>
	public static class DependencyInjection
	{
		/// <summary>
		/// Windsor's default lifestyle is singleton. Every Component below without a lifestyle is
		/// shared for the container's life, so ConnectionWatcher subscribes to network events only
		/// once.
		/// </summary>
		public static IWindsorContainer RegisterRestoreClient(this IWindsorContainer container,
			ServiceOptions serviceOptions, IConfigurationHelper configurationHelper)
		{
			container
				.Register(
					Classes
						.FromThisAssembly()
						.BasedOn<ViewModelBase>()
						.LifestyleTransient(),
					Classes
						.FromThisAssembly()
						.BasedOn<Window>()
						.WithService.Self()
						.LifestyleTransient(),
					Component
						.For<IWindowManager, IWindowManagerBase>()
						.ImplementedBy<WindowManager>(),
					Component
						.For<IConnectionManager>()
						.ImplementedBy<ConnectionManager>(),
					Component
						.For<IConnectionWatcher>()
						.ImplementedBy<ConnectionWatcher>(),
					Component
						.For<IMessageBus, IUiMessageBus>()
						.ImplementedBy<MessageBus>(),
					Component
						.For<IApplicationHelper>()
						.ImplementedBy<ApplicationHelper>(),
					Component
						.For<IConfigurationHelper>()
						.Instance(configurationHelper),
					Component
						.For<DatabaseHelper>(),
					Component
						.For<IRestoreManager>()
						.ImplementedBy<RestoreManager>())
				.RegisterApi4Wrapper(serviceOptions, configurationHelper)
				.RegisterDao()
				.RegisterCommonUi();

			// ResourceHelper (PhraseHelper) takes its helpers through static properties.
			ResourceHelper.ApplicationHelper = container.Resolve<IApplicationHelper>();
			// This comes after Register because Resolve needs those registrations in place.
			// ResourceHelper's properties are static and process-wide, so the last container to
			// run this sets them for everyone.
			ResourceHelper.ConfigurationHelper = configurationHelper;
			return container;
		}

		private static IWindsorContainer RegisterApi4Wrapper(this IWindsorContainer container,
			ServiceOptions serviceOptions, IConfigurationHelper configurationHelper)
		{
			// Client.GetClient runs now, during registration, not on first resolve. The one
			// instance serves both IClient and Client.
			return container.Register(
				Component
					.For<IClient, Client>()
					.Instance(Client.GetClient(configurationHelper)),
				Component
					.For<ITokenStore>()
					.ImplementedBy<DbTokenStore>(),
				Component
					.For<ServiceOptions>()
					.Instance(serviceOptions),
				Component
					.For<IIdentityService>()
					.ImplementedBy<IdentityService>(),
				Component
					.For<IUsersService>()
					.ImplementedBy<UsersService>(),
				Component
					.For<IBackupClientsService>()
					.ImplementedBy<BackupClientsService>(),
				Component
					.For<IInternalClientService>()
					.ImplementedBy<InternalClientService>(),
				Component
					.For<IFilesService>()
					.ImplementedBy<FilesService>(),
				Component
					.For<IDownloadService>()
					.ImplementedBy<DownloadService>());
		}

		/// <summary>
		/// Every table of the shared database is registered as IDaoBase, so DatabaseHelper can
		/// create them when the restore client is the first to open the database.
		/// </summary>
		private static IWindsorContainer RegisterDao(this IWindsorContainer container)
		{
			// Several components share IDaoBase, so a single Resolve<IDaoBase> returns only the
			// first registered. Getting every table takes ResolveAll or an array dependency.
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
				Component.For<IUploadQueueDao, IDaoBase>()
					.ImplementedBy<UploadQueueDao>());
		}
	}
}
