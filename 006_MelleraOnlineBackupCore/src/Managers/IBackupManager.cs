/*
 * A manager that can trigger an immediate backup-set scan, refresh its schedule asynchronously,
 * and report the next scan time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mellera.OnlineBackup.Core.Managers
{
    public interface IBackupManager : IManager
    {
        void ScanBackupSetNow();

        Task UpdateBackupScheduleAsync(CancellationToken cancellationToken = default(CancellationToken));

        Task<DateTime> GetNextBackupScan(CancellationToken cancellationToken);
    }
}
