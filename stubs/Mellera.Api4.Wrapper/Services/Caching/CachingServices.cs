// Stand-in for the vendor's Mellera.Api4.Wrapper web API client and its backup server (see README, "Stand-ins").
using System;
using System.Threading;
using System.Threading.Tasks;
using Mellera.Api4.Wrapper.Entities;

namespace Mellera.Api4.Wrapper.Services.Caching
{
    /// <summary>Keeps the web addresses for the cache's lifetime.</summary>
    public class CachingSettingsService : ISettingsService
    {
        private readonly ISettingsService m_Inner;
        private readonly ICache<WebUrls> m_Cache;

        public CachingSettingsService(ISettingsService inner, ICache<WebUrls> cache)
        {
            m_Inner = inner;
            m_Cache = cache;
        }

        public async Task<WebUrls> GetWebUrlsAsync(CancellationToken cancellationToken)
        {
            if (m_Cache.TryGet(string.Empty, out var urls)) return urls;
            urls = await m_Inner.GetWebUrlsAsync(cancellationToken);
            m_Cache.Set(string.Empty, urls);
            return urls;
        }
    }

    /// <summary>Keeps the user, subscription and storage answers, only for the same access token.</summary>
    public class CachingUsersService : IUsersService
    {
        private readonly IUsersService m_Inner;
        private readonly ICache<User> m_UserCache;
        private readonly ICache<Subscription> m_SubscriptionCache;
        private readonly ICache<UserStorage> m_StorageCache;
        private readonly ITokenStore m_TokenStore;

        public CachingUsersService(IUsersService inner, ICache<User> userCache, ICache<Subscription> subscriptionCache,
            ICache<UserStorage> storageCache, ITokenStore tokenStore)
        {
            m_Inner = inner;
            m_UserCache = userCache;
            m_SubscriptionCache = subscriptionCache;
            m_StorageCache = storageCache;
            m_TokenStore = tokenStore;
        }

        public Task<User> GetMeAsync(CancellationToken cancellationToken)
        {
            return GetAsync(m_UserCache, m_Inner.GetMeAsync, cancellationToken);
        }

        public Task<Subscription> GetSubscriptionAsync(CancellationToken cancellationToken)
        {
            return GetAsync(m_SubscriptionCache, m_Inner.GetSubscriptionAsync, cancellationToken);
        }

        public Task<UserStorage> GetStorageAsync(CancellationToken cancellationToken)
        {
            return GetAsync(m_StorageCache, m_Inner.GetStorageAsync, cancellationToken);
        }

        private async Task<T> GetAsync<T>(ICache<T> cache, Func<CancellationToken, Task<T>> get, CancellationToken cancellationToken)
        {
            var key = (await m_TokenStore.GetAsync(cancellationToken))?.AccessToken;
            if (key != null && cache.TryGet(key, out var value)) return value;
            value = await get(cancellationToken);
            if (key != null) cache.Set(key, value);
            return value;
        }
    }

    /// <summary>Keeps the backup policy; everything else goes to the next service.</summary>
    public class CachingBackupClientsService : IBackupClientsService
    {
        private readonly IBackupClientsService m_Inner;
        private readonly ICache<BackupPolicy> m_Cache;

        public CachingBackupClientsService(IBackupClientsService inner, ICache<BackupPolicy> cache)
        {
            m_Inner = inner;
            m_Cache = cache;
        }

        public async Task<BackupPolicy> GetPolicyAsync(CancellationToken cancellationToken = default)
        {
            if (m_Cache.TryGet(string.Empty, out var policy)) return policy;
            policy = await m_Inner.GetPolicyAsync(cancellationToken);
            m_Cache.Set(string.Empty, policy);
            return policy;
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
