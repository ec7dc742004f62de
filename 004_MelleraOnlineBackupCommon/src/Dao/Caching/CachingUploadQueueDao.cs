/*
 * Wraps another upload-queue DAO and caches two of its answers, the queue count and the total
 * queue size, so repeated reads skip the inner query. Both caches start empty and are filled
 * lazily by the first CountAsync or TotalQueueSizeAsync call. After that, a single save or a
 * successful take adjusts them in place. A bulk save, emptying the queue or re-queuing failed
 * items clears them, and so does a timer firing every cacheExpirationTime. Every other call is
 * passed straight to the inner DAO. Dispose or the finalizer stops the timer.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using log4net;

using Mellera.OnlineBackup.Common.Entities;

namespace Mellera.OnlineBackup.Common.Dao.Caching
{
    public class CachingUploadQueueDao : IUploadQueueDao, IDisposable
    {
        /// <summary>
        /// The wrapped DAO does all real storage work. The constructor check guarantees it is never
        /// null.
        /// </summary>
        private readonly IUploadQueueDao m_Inner;
        /// <summary>
        /// Clears both caches on each tick. System.Timers.Timer raises Elapsed on a thread-pool
        /// thread, so the caches can be reset while another call is using them.
        /// </summary>
        private readonly System.Timers.Timer m_ClearCacheTimer;

        /// <summary>
        /// A null value means unknown: the next TotalQueueSizeAsync call queries the inner DAO and
        /// stores the result here.
        /// </summary>
        private long? TotalQueueSizeCache { get; set; }
        /// <summary>
        /// A null value means unknown: the next CountAsync call reloads it. AnyAsync also reads it,
        /// but never fills it.
        /// </summary>
        private int? QueueCountCache { get; set; }

        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public CachingUploadQueueDao(IUploadQueueDao uploadQueueDao, TimeSpan cacheExpirationTime)
        {
            if (uploadQueueDao == null)
                throw new ArgumentNullException("uploadQueueDao");

            m_Inner = uploadQueueDao;

            m_ClearCacheTimer = new System.Timers.Timer();
            // The interval is in milliseconds, so TimeSpan.FromMinutes(5) gives 300000.
            // System.Timers.Timer rejects a zero or negative interval with an ArgumentException.
            // Because AutoReset defaults to true, the timer keeps firing.
            m_ClearCacheTimer.Interval = cacheExpirationTime.TotalMilliseconds;
            m_ClearCacheTimer.Elapsed += ClearCacheTimer_Elapsed;
            m_ClearCacheTimer.Start();
        }

        public System.Threading.Tasks.Task<bool> AnyAsync(CancellationToken cancellationToken)
        {
            // A cached count lets this answer without a query. Without a cached count it falls
            // through to the database. It is read once, as the timer can clear it on another thread.
            var count = QueueCountCache;
            if (count.HasValue)
                return System.Threading.Tasks.Task.FromResult(count > 0);
            return m_Inner.AnyAsync(cancellationToken);
        }

        public System.Threading.Tasks.Task<bool> AnyFailedAsync(CancellationToken cancellationToken)
        {
            return m_Inner.AnyFailedAsync(cancellationToken);
        }

        /// <summary>
        /// Reads the cache once into a local, queries the inner DAO only when it is empty, then
        /// stores the answer. For example, if the inner DAO returns 7, a later TakeFirstAsync that
        /// removes an item brings it to 6 with no further query.
        /// </summary>
        public async System.Threading.Tasks.Task<int> CountAsync(CancellationToken cancellationToken)
        {
            var count = QueueCountCache;
            if (!count.HasValue)
            {
                count = await m_Inner.CountAsync(cancellationToken);
                QueueCountCache = count;
            }
            return count.Value;
        }

        public System.Threading.Tasks.Task<int> CountFailedAsync(CancellationToken cancellationToken)
        {
            return m_Inner.CountFailedAsync(cancellationToken);
        }

        public async System.Threading.Tasks.Task EmptyQueueAsync(CancellationToken cancellationToken)
        {
            // The cache is cleared only after the inner call completes. If that call throws, the
            // cached values are left as they were.
            await m_Inner.EmptyQueueAsync(cancellationToken);
            ClearCache();
        }

        public System.Threading.Tasks.Task<bool> ExistsAsync(string path, CancellationToken cancellationToken)
        {
            return m_Inner.ExistsAsync(path, cancellationToken);
        }

        public System.Threading.Tasks.Task<IEnumerable<IUploadQueueItem>> GetAllAsync(int limit = 100000, CancellationToken cancellationToken = default(CancellationToken))
        {
            return m_Inner.GetAllAsync(limit, cancellationToken);
        }

        public System.Threading.Tasks.Task<IEnumerable<IUploadQueueItem>> GetAllFailedAsync(int limit = 100000, CancellationToken cancellationToken = default(CancellationToken))
        {
            return m_Inner.GetAllFailedAsync(limit, cancellationToken);
        }

        public async System.Threading.Tasks.Task PutFailedBackInQueueAsync(CancellationToken cancellationToken)
        {
            await m_Inner.PutFailedBackInQueueAsync(cancellationToken);
            ClearCache();
        }

        public async System.Threading.Tasks.Task SaveAsync(IResourceItem uploadQueueItem, CancellationToken cancellationToken)
        {
            await m_Inner.SaveAsync(uploadQueueItem, cancellationToken);
            // A single save adjusts the cached values rather than clearing them, so a cached count
            // stays usable without a reload.
            IncreaseCache(uploadQueueItem);
        }

        public async System.Threading.Tasks.Task SaveAsync(IEnumerable<IResourceItem> uploadQueueItems, CancellationToken cancellationToken)
        {
            await m_Inner.SaveAsync(uploadQueueItems, cancellationToken);
            // Bulk saves clear the cache instead of adding each item, and the next read reloads it
            // from the inner DAO.
            ClearCache();
        }

        public System.Threading.Tasks.Task SaveFailedAsync(IResourceItem uploadQueueItem, CancellationToken cancellationToken)
        {
            return m_Inner.SaveFailedAsync(uploadQueueItem, cancellationToken);
        }

        public async System.Threading.Tasks.Task<IUploadQueueItem> TakeFirstAsync(CancellationToken cancellationToken)
        {
            var item = await m_Inner.TakeFirstAsync(cancellationToken);
            // The inner take returns null when nothing was taken, and DecreaseCache then leaves
            // both values unchanged.
            DecreaseCache(item);
            return item;
        }
		public async System.Threading.Tasks.Task<IUploadQueueItem> TakeSmallestAsync(CancellationToken cancellationToken)
        {
            var item = await m_Inner.TakeSmallestAsync(cancellationToken);
            DecreaseCache(item);
            return item;
        }
		public async System.Threading.Tasks.Task<IUploadQueueItem> TakeFromPathAsync(string fullPath, CancellationToken cancellationToken)
        {
            var item = await m_Inner.TakeFromPathAsync(fullPath, cancellationToken);
            DecreaseCache(item);
            return item;
        }

        public async System.Threading.Tasks.Task<long> TotalQueueSizeAsync(CancellationToken cancellationToken)
        {
            var size = TotalQueueSizeCache;
            if (!size.HasValue)
            {
                size = await m_Inner.TotalQueueSizeAsync(cancellationToken);
                TotalQueueSizeCache = size;
            }
            return size.Value;
        }

        public System.Threading.Tasks.Task ValidateTableAsync(CancellationToken cancellationToken)
        {
            return m_Inner.ValidateTableAsync(cancellationToken);
        }

        private void ClearCache()
        {
            QueueCountCache = null;
            TotalQueueSizeCache = null;
        }

        /// <summary>
        /// Adjusts only values that are already loaded; an unknown value stays null and is reloaded
        /// on its next read. Example: count 3 and size 1000, after saving an item of Size 200,
        /// become 4 and 1200.
        /// </summary>
        private void IncreaseCache(IResourceItem resourceItem)
        {
            if (QueueCountCache.HasValue)
                QueueCountCache += 1;

            if (TotalQueueSizeCache.HasValue)
                TotalQueueSizeCache += resourceItem.Size;
        }

        /// <summary>
        /// Subtracts one from the count and the item's Size from the total, each only when that
        /// value is cached and an item was actually returned.
        /// </summary>
        private void DecreaseCache(IUploadQueueItem uploadQueueItem)
        {
            if (uploadQueueItem != null)
            {
                if (QueueCountCache.HasValue)
                    QueueCountCache -= 1;
            }

            if (uploadQueueItem != null)
            {
                if (TotalQueueSizeCache.HasValue)
                    TotalQueueSizeCache -= uploadQueueItem.Size;
            }
        }

        /// <summary>
        /// Runs on the timer's thread. Any exception is logged rather than allowed to escape the
        /// event handler.
        /// </summary>
        private void ClearCacheTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                ClearCache();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Runs only when Dispose was not called, because Dispose suppresses finalization.
        /// </summary>
        ~CachingUploadQueueDao()
        {
            Cleanup();
        }

        private void Cleanup()
        {
            try
            {
                // The null-conditional call covers a constructor that threw before the timer was
                // assigned. The finalizer still runs on such a partially built object.
                m_ClearCacheTimer?.Dispose();
            }
            catch
            {
            }
        }

        private bool m_Disposed = false;
        private bool Disposed
        {
            // Synchronized takes a lock on this instance, the same lock that Dispose holds.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return m_Disposed;
            }
        }

        /// <summary>
        /// The lock on this instance makes concurrent calls run one at a time. A second call finds
        /// m_Disposed set and does nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Dispose()
        {
            if (!m_Disposed)
            {
                Cleanup();
                m_Disposed = true;
                GC.SuppressFinalize(this);
            }
        }

        #endregion IDisposable Members
    }
}
