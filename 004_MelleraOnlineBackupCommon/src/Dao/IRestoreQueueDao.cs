/*
 * Async queue of restore items. Items can be saved singly or in bulk, peeked, counted, deleted by
 * Id or cleared, and their total size is returned as a 64-bit value.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Mellera.OnlineBackup.Common.Entities;

namespace Mellera.OnlineBackup.Common.Dao
{
	public interface IRestoreQueueDao : IDaoBase
	{
		/// <summary>
		/// CancellationToken is written with its full namespace here because this file does not
		/// import System.Threading.
		/// </summary>
		Task<IRestoreQueueItem> PeekAsync(System.Threading.CancellationToken cancellationToken = default);
		Task SaveAsync(IEnumerable<IRestoreQueueItem> uploadQueueItems, System.Threading.CancellationToken cancellationToken = default);
		Task SaveAsync(IRestoreQueueItem uploadQueueItem, System.Threading.CancellationToken cancellationToken = default);
		Task<int> CountAsync(System.Threading.CancellationToken cancellationToken = default);
		Task<Int64> TotalQueueSizeAsync(System.Threading.CancellationToken cancellationToken = default);
		Task DeleteAsync(int id, System.Threading.CancellationToken cancellationToken = default);
		Task EmptyQueueAsync(System.Threading.CancellationToken cancellationToken = default);
	}
}
