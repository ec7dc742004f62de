/*
 * Async store of deserted-file items, which can be saved one at a time or in bulk. Items are
 * counted, read in full or up to a limit, deleted by integer Id, or cleared all at once.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mellera.OnlineBackup.Common.Entities;

namespace Mellera.OnlineBackup.Common.Dao
{
	public interface IDesertedFileListDao : IDaoBase
	{
		#region Methods

		Task<int> CountAsync(CancellationToken cancellationToken = default);
		Task DeleteAsync(int id, CancellationToken cancellationToken = default);
		Task EmptyQueueAsync(CancellationToken cancellationToken = default);
		Task SaveAsync(IEnumerable<IDesertedFileItem> items, CancellationToken cancellationToken = default);
		Task SaveAsync(IDesertedFileItem item, CancellationToken cancellationToken = default);
		Task<IEnumerable<IDesertedFileItem>> GetAllAsync(CancellationToken cancellationToken = default);
		/// <summary>
		/// Same as the full read, but returns at most limit items.
		/// </summary>
		Task<IEnumerable<IDesertedFileItem>> GetAllAsync(int limit, CancellationToken cancellationToken = default);

		#endregion
	}
}
