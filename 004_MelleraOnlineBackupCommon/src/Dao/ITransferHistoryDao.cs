/*
 * Async store of transfer history, saved one item or many at a time, read back up to a limit, or
 * cleared completely.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mellera.OnlineBackup.Common.Entities;

namespace Mellera.OnlineBackup.Common.Dao
{
	public interface ITransferHistoryDao : IDaoBase
	{
		#region Methods

		Task SaveAsync(ITransferHistoryItem item, CancellationToken cancellationToken = default);
		Task SaveAsync(IEnumerable<ITransferHistoryItem> items, CancellationToken cancellationToken = default);
		/// <summary>
		/// Returns at most top items, 1000 unless a caller passes another value.
		/// </summary>
		Task<IEnumerable<ITransferHistoryItem>> GetAllAsync(int top = 1000, CancellationToken cancellationToken = default);
		Task EmptyQueueAsync(CancellationToken cancellationToken = default);

		#endregion
	}
}
