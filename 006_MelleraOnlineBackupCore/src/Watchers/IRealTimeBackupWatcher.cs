/*
 * A watcher that is started asynchronously with a cancellation token and stopped synchronously.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mellera.OnlineBackup.Core.Watchers
{
    public interface IRealTimeBackupWatcher
    {
        Task StartAsync(CancellationToken cancellationToken);

        void Stop();
    }
}
