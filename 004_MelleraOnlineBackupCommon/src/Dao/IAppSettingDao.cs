/*
 * Async key-value store for application settings: save one value, read one value or all of them as
 * a dictionary, and delete one key or all keys.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mellera.OnlineBackup.Common.Entities;

namespace Mellera.OnlineBackup.Common.Dao
{
	public interface IAppSettingDao : IDaoBase
	{
		Task SaveAsync(string key, string value, CancellationToken cancellationToken = default);
		Task DeleteAsync(string key, CancellationToken cancellationToken = default);
		/// <summary>
		/// The overload without a key deletes all stored settings.
		/// </summary>
		Task DeleteAsync(CancellationToken cancellationToken = default);
		Task<string> GetAsync(string key, CancellationToken cancellationToken = default);
		Task<IDictionary<string, string>> GetAsync(CancellationToken cancellationToken = default);
	}
}
