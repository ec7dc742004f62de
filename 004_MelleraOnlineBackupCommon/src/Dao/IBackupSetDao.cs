/*
 * Async access to stored backup sets: read all of them, delete all of them, or save one and get an
 * IBackupSet back.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mellera.Api4.Wrapper.Entities;
using Mellera.OnlineBackup.Common.Entities;

namespace Mellera.OnlineBackup.Common.Dao
{
	public interface IBackupSetDao : IDaoBase
	{
		Task<IEnumerable<IBackupSet>> GetAllAsync(CancellationToken cancellationToken = default);
		Task DeleteAllAsync(CancellationToken cancellationToken = default);
		Task<IBackupSet> SaveAsync(IBackupSet backupSet, CancellationToken cancellationToken = default);
	}
}
