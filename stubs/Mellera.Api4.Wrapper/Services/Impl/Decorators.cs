// Stand-in for the vendor's Mellera.Api4.Wrapper web API client and its backup server (see README, "Stand-ins").
using System;
using System.Threading;
using System.Threading.Tasks;
using Mellera.Api4.Wrapper.Entities;

namespace Mellera.Api4.Wrapper.Services.Impl
{
    /// <summary>The outermost IUsersService layer; passes through.</summary>
    public class UsersServiceWrapper : IUsersService
    {
        private readonly IUsersService m_Inner;

        public UsersServiceWrapper(IUsersService inner)
        {
            m_Inner = inner;
        }

        public Task<User> GetMeAsync(CancellationToken cancellationToken)
        {
            return m_Inner.GetMeAsync(cancellationToken);
        }

        public Task<Subscription> GetSubscriptionAsync(CancellationToken cancellationToken)
        {
            return m_Inner.GetSubscriptionAsync(cancellationToken);
        }

        public Task<UserStorage> GetStorageAsync(CancellationToken cancellationToken)
        {
            return m_Inner.GetStorageAsync(cancellationToken);
        }
    }

    /// <summary>Sits between the caches and BackupClientsService; the stand-in's policy is already complete, so it passes through.</summary>
    public class PolicyComplementBackupClientsService : IBackupClientsService
    {
        private readonly IBackupClientsService m_Inner;

        public PolicyComplementBackupClientsService(IBackupClientsService inner)
        {
            m_Inner = inner;
        }

        public Task<BackupPolicy> GetPolicyAsync(CancellationToken cancellationToken = default)
        {
            return m_Inner.GetPolicyAsync(cancellationToken);
        }

        public Task<BackupClient> GetClientAsync(Guid licenseId, CancellationToken cancellationToken)
        {
            return m_Inner.GetClientAsync(licenseId, cancellationToken);
        }

        public Task<BackupClients> GetClientsAsync(CancellationToken cancellationToken)
        {
            return m_Inner.GetClientsAsync(cancellationToken);
        }

        public Task RegisterClientAsync(Guid licenseId, string name, CancellationToken cancellationToken = default)
        {
            return m_Inner.RegisterClientAsync(licenseId, name, cancellationToken);
        }
    }
}
