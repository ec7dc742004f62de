/*
 * Async store of blacklisted items. It saves one or many IResourceItem entries and reads them back
 * as IBlackListItem with an integer Id, which DeleteAsync uses.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mellera.OnlineBackup.Common.Entities;

namespace Mellera.OnlineBackup.Common.Dao
{
	public interface IBlackListDao : IDaoBase
	{
		#region Methods

		Task<int> CountAsync(CancellationToken cancellationToken = default);
		Task DeleteAsync(int id, CancellationToken cancellationToken = default);
		/// <summary>
		/// Clears all stored blacklist items at once, as opposed to DeleteAsync for a single id.
		/// </summary>
		Task EmptyQueueAsync(CancellationToken cancellationToken = default);
		Task SaveAsync(IEnumerable<IResourceItem> blackListItem, CancellationToken cancellationToken = default);
		Task SaveAsync(IResourceItem blackListItem, CancellationToken cancellationToken = default);
		Task<IEnumerable<IBlackListItem>> GetAllAsync(CancellationToken cancellationToken = default);

		#endregion
	}
}
