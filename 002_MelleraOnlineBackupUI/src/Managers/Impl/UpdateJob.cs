/*
 * Quartz job for the periodic update check: each firing hands the job's cancellation token to
 * ReportUpdateAsync and logs any failure, so it never reaches the scheduler.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using Quartz;

namespace Mellera.OnlineBackup.UI.Managers.Impl
{
	/// <summary>
	/// Quartz never runs two checks of this job at once.
	/// </summary>
	[DisallowConcurrentExecution]
	public class UpdateJob : IUpdateJob
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private readonly IUpdateManager m_UpdateManager;

		public UpdateJob(IUpdateManager updateManager)
		{
			m_UpdateManager = updateManager;
		}

		public async Task Execute(IJobExecutionContext context)
		{
			try
			{
				await m_UpdateManager.ReportUpdateAsync(context.CancellationToken);
			}
			catch (Exception ex)
			{
				logger.Error("Scheduled update check failed!", ex);
			}
		}
	}
}
