/*
 * Async store of resumable uploads, looked up as the first entry or by full path. Entries are
 * inserted, updated, deleted by object or Id, or cleared.
 */
using System.Data.SQLite;
using log4net;
using Mellera.OnlineBackup.Common.Entities;
using System.Threading.Tasks;
using System.Threading;

namespace Mellera.OnlineBackup.Common.Dao
{
	/// <summary>
	/// Unlike the other DAO interfaces here, this one does not extend IDaoBase, so it declares no
	/// ValidateTableAsync.
	/// </summary>
	public interface IResumableUploadDao
	{
		Task<IResumableUpload> GetFirstAsync(CancellationToken cancellationToken = default);
        Task<IResumableUpload> GetResumableUploadAsync(string fullPath, CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns an IResumableUpload rather than nothing, so callers receive an object back from
        /// the insert.
        /// </summary>
        Task<IResumableUpload> InsertAsync(IResumableUpload resourceItem, CancellationToken cancellationToken = default);
        Task UpdateAsync(IResumableUpload resumableUpload, CancellationToken cancellationToken = default);
        Task DeleteAsync(IResumableUpload resumableUpload, CancellationToken cancellationToken = default);
        Task DeleteAsync(int id, CancellationToken cancellationToken = default);
        Task EmptyQueueAsync(CancellationToken cancellationToken = default);
	}
}
