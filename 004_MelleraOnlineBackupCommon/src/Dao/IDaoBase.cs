/*
 * Declares table validation as an async member shared by the DAO interfaces that derive from it.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mellera.OnlineBackup.Common.Dao
{
	public interface IDaoBase
	{
		Task ValidateTableAsync(CancellationToken cancellationToken = default);
	}
}
