/*
 * A manager that can asynchronously empty the list of deserted files, with optional cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mellera.OnlineBackup.Core.Managers
{
    public interface IDeleteManager : IManager
    {
        Task EmptyDesertedFileListAsync(CancellationToken cancellationToken = default(CancellationToken));
    }
}
