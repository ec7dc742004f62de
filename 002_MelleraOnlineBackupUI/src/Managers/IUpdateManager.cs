using System.Threading;
using System.Threading.Tasks;
using Mellera.OnlineBackup.UI.Entities;

namespace Mellera.OnlineBackup.UI.Managers
{
    /// <summary>
    /// Looks for a newer version of the client in the update manifest.
    /// </summary>
    public interface IUpdateManager
    {
        /// <summary>
        /// Returns the newest version the manifest offers for the running one, with its installer
        /// downloaded to UpdateManager.GetInstallationFileFullName(), or null when there is none.
        /// </summary>
        Task<IUpdateVersion> CheckForUpdateAsync();

        /// <summary>
        /// Schedules the update job, which checks again at intervals.
        /// </summary>
        Task StartAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Run by the update job: a found version is published as ProgramUpdateFoundMessage, and
        /// the job pauses until StartAsync is called again.
        /// </summary>
        Task ReportUpdateAsync(CancellationToken cancellationToken);
    }
}
