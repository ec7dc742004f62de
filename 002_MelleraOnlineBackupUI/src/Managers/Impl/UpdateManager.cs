using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using log4net;
using Quartz;
using Mellera.OnlineBackup.Common.Helpers;
using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.CommonUI.Messaging;
using Mellera.OnlineBackup.CommonUI.Messaging.Messages;
using Mellera.OnlineBackup.UI.Assemblers;
using Mellera.OnlineBackup.UI.Entities;

namespace Mellera.OnlineBackup.UI.Managers.Impl
{
	/// <summary>
	/// Reads the manifest at UpdateManifestUrl and downloads the installer of a newer version.
	/// WebClient reads http(s) and file addresses and goes through WebRequest.DefaultWebProxy.
	/// </summary>
	public class UpdateManager : IUpdateManager
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private static readonly TimeSpan CheckInterval = TimeSpan.FromHours(6);

		private readonly JobKey m_UpdateJobKey = new JobKey("UpdateJob");

		private readonly IScheduler m_Scheduler;
		private readonly IUiMessageBus m_MessageBus;
		private readonly IConfigurationHelper m_ConfigurationHelper;

		/// <summary>
		/// App's start-up check passes null for the scheduler and the bus: it only calls
		/// CheckForUpdateAsync.
		/// </summary>
		public UpdateManager(IScheduler scheduler, IUiMessageBus messageBus, IApplicationHelper applicationHelper, IConfigurationHelper configurationHelper)
		{
			m_Scheduler = scheduler;
			m_MessageBus = messageBus;
			m_ConfigurationHelper = configurationHelper;
		}

		public static string GetInstallationFileFullName()
		{
			return Path.Combine(Path.GetTempPath(), "MelleraOnlineBackupSetup.exe");
		}

		public async Task<IUpdateVersion> CheckForUpdateAsync()
		{
			using (var client = new WebClient())
			{
				var manifest = new XmlDocument();
				manifest.LoadXml(await client.DownloadStringTaskAsync(m_ConfigurationHelper.UpdateManifestUrl));

				// The newest version offered to a range (from..to) that holds the running version.
				Version currentVersion = ApplicationHelper.GetCurrentVersion();
				IUpdateVersion latestVersion = UpdateAssembler.Convert(manifest).UpdateVersions
					.Where(v => v.Version > currentVersion && v.FromVersion <= currentVersion && currentVersion <= v.ToVersion)
					.OrderByDescending(v => v.Version)
					.FirstOrDefault();

				if (latestVersion != null)
				{
					logger.InfoFormat("Version {0} found. Downloading {1}", latestVersion.Version, latestVersion.UpdateUrl);
					await client.DownloadFileTaskAsync(latestVersion.UpdateUrl, GetInstallationFileFullName());
				}

				return latestVersion;
			}
		}

		/// <summary>
		/// The first check runs one interval from now: App has just checked at start-up, or the
		/// user has just declined the update found.
		/// </summary>
		public async Task StartAsync(CancellationToken cancellationToken = default)
		{
			var jobDetail = JobBuilder.Create<IUpdateJob>().WithIdentity(m_UpdateJobKey).Build();
			var trigger = TriggerBuilder.Create()
				.StartAt(DateTimeOffset.UtcNow.Add(CheckInterval))
				.WithSimpleSchedule(s => s.WithInterval(CheckInterval).RepeatForever())
				.Build();

			// Replaces the job paused by ReportUpdateAsync, if any.
			await m_Scheduler.DeleteJob(m_UpdateJobKey, cancellationToken);
			await m_Scheduler.ScheduleJob(jobDetail, trigger, cancellationToken);
		}

		public async Task ReportUpdateAsync(CancellationToken cancellationToken)
		{
			IUpdateVersion latestVersion = await CheckForUpdateAsync();
			if (latestVersion != null)
			{
				await m_Scheduler.PauseJob(m_UpdateJobKey, cancellationToken);
				m_MessageBus.OnProgramUpdateFound.Publish(new ProgramUpdateFoundMessage(latestVersion.IsMandatory));
			}
		}
	}
}
