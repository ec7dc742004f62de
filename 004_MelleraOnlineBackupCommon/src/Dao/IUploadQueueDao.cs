/*
 * Async upload queue with a separate failed section. Items are saved as IResourceItem, singly or
 * in bulk, and read back as IUploadQueueItem, either in lists limited to 100000 by default or one
 * at a time by first position, smallest size or full path. The interface also answers counts,
 * total size, existence by path and whether any items or failed items exist, and can clear the
 * queue. The failed section has its own count and save, plus PutFailedBackInQueueAsync to return
 * failed items to the main queue.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mellera.OnlineBackup.Common.Entities;

namespace Mellera.OnlineBackup.Common.Dao
{
	public interface IUploadQueueDao : IDaoBase
    {
        #region Methods

        Task<IUploadQueueItem> TakeFirstAsync(CancellationToken cancellationToken = default);

        Task<IUploadQueueItem> TakeSmallestAsync(CancellationToken cancellationToken = default);

        Task<IUploadQueueItem> TakeFromPathAsync(string fullPath, CancellationToken cancellationToken = default);

        /// <summary>
        /// limit caps the number of returned items; 100000 unless the caller passes another value.
        /// </summary>
        Task<IEnumerable<IUploadQueueItem>> GetAllAsync(int limit = 100000, CancellationToken cancellationToken = default);

        /// <summary>
        /// Same default cap as GetAllAsync, applied to the failed items.
        /// </summary>
        Task<IEnumerable<IUploadQueueItem>> GetAllFailedAsync(int limit = 100000, CancellationToken cancellationToken = default);

        Task<bool> ExistsAsync(string path, CancellationToken cancellationToken = default);

        Task<bool> AnyAsync(CancellationToken cancellationToken = default);

        Task<bool> AnyFailedAsync(CancellationToken cancellationToken = default);

        Task<int> CountAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Returned as a long, so very large queues cannot overflow an int.
        /// </summary>
        Task<long> TotalQueueSizeAsync(CancellationToken cancellationToken = default);

        Task SaveAsync(IEnumerable<IResourceItem> uploadQueueItems, CancellationToken cancellationToken = default);

        Task SaveAsync(IResourceItem uploadQueueItem, CancellationToken cancellationToken = default);

        Task EmptyQueueAsync(CancellationToken cancellationToken = default);

        #endregion

        #region Failed Methods

        Task<int> CountFailedAsync(CancellationToken cancellationToken = default);

        Task SaveFailedAsync(IResourceItem uploadQueueItem, CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes no item or path argument, only a cancellation token.
        /// </summary>
        Task PutFailedBackInQueueAsync(CancellationToken cancellationToken = default);

        #endregion
    }
}
