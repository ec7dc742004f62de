// Stand-in for the vendor's Mellera.Api4.Wrapper web API client and its backup server (see README, "Stand-ins").
using System;
using System.Threading;
using System.Threading.Tasks;
using Mellera.Api4.Wrapper.Entities;

namespace Mellera.Api4.Wrapper.Services
{
    /// <summary>The account's backup clients (licences) and its backup policy.</summary>
    public interface IBackupClientsService
    {
        Task<BackupPolicy> GetPolicyAsync(CancellationToken cancellationToken = default);

        Task<BackupClient> GetClientAsync(Guid licenseId, CancellationToken cancellationToken);

        Task<BackupClients> GetClientsAsync(CancellationToken cancellationToken);

        /// <summary>Registers a backup client under the given id; PaymentRequired when the account holds no free licence.</summary>
        Task RegisterClientAsync(Guid licenseId, string name, CancellationToken cancellationToken = default);
    }
}
