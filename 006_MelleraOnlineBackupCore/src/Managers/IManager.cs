/*
 * Defines the lifecycle shared by the managers: asynchronous start and stop with optional
 * cancellation, plus a WorkingState. That enum has only three distinct values, so each other name
 * equals one of them; Uploading, for example, is the same value as Working.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mellera.OnlineBackup.Core.Managers
{
    public enum WorkingState
    {
        Idle,
        Starting,
        Working,
        // The names the main window's states use for the members above.
        Stopped = Idle,
        Scanning = Starting,
        Uploading = Working,
        StateScanning = Starting,
        StateProcessing = Working
    }

    public interface IManager
    {
        WorkingState WorkingState { get; }

        Task StartAsync(CancellationToken cancellationToken = default(CancellationToken));

        Task StopAsync(CancellationToken cancellationToken = default(CancellationToken));
    }
}
