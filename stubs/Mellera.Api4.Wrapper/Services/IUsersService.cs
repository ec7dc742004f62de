// Stand-in for the vendor's Mellera.Api4.Wrapper web API client and its backup server (see README, "Stand-ins").
using System.Threading;
using System.Threading.Tasks;
using Mellera.Api4.Wrapper.Entities;

namespace Mellera.Api4.Wrapper.Services
{
    public interface IUsersService
    {
        /// <summary>The signed-in user (from the token in ITokenStore).</summary>
        Task<User> GetMeAsync(CancellationToken cancellationToken);

        Task<Subscription> GetSubscriptionAsync(CancellationToken cancellationToken);

        /// <summary>How much the account may still store.</summary>
        Task<UserStorage> GetStorageAsync(CancellationToken cancellationToken);
    }
}
