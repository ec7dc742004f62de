using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mellera.OnlineBackup.Core.Managers
{
    /// <summary>
    /// Works through the restore queue; the outcome of a run comes as RestoreEndedMessage.
    /// </summary>
    public interface IRestoreManager : IManager, IDisposable
    {
        Task<WorkingState> GetWorkingState(CancellationToken cancellationToken);
    }
}
