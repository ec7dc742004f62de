/*
 * Fetches the backup policy synchronously: it runs the service's async GetPolicyAsync on the
 * thread pool, blocks on the result and converts the returned BackupPolicy to an IPolicy with
 * ToPolicy.
 */
using Mellera.OnlineBackup.Common.Entities;

using Mellera.Api4.Wrapper.Services;
using Mellera.Api4.Wrapper.Entities;

using System;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.ExceptionServices;


namespace Mellera.OnlineBackup.Common.Extensions
{
	public static class ExtensionToBackupClientService
	{
		public static IPolicy GetPolicy(this IBackupClientsService backupClientsService, CancellationToken cancellationToken = new CancellationToken())
		{
			Task<BackupPolicy> policyTask;
			try
			{
				policyTask = Task.Run(() => backupClientsService.GetPolicyAsync(cancellationToken), cancellationToken);
				return policyTask.Result.ToPolicy();
			}
			catch (AggregateException aex)
			{
				// Result wraps failures, including cancellation, in an AggregateException, so the
				// innermost exception is rethrown with its original stack and callers can catch,
				// for example, a TaskCanceledException directly.
				ExceptionDispatchInfo.Capture(aex.GetBaseException()).Throw();
				throw;
			}
		}
	}

}
