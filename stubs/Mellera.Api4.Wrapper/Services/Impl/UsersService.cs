// Stand-in for the vendor's Mellera.Api4.Wrapper web API client and its backup server (see README, "Stand-ins").
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mellera.Api4.Wrapper.Configuration;
using Mellera.Api4.Wrapper.Entities;
using Mellera.Api4.Wrapper.Local;

namespace Mellera.Api4.Wrapper.Services.Impl
{
    public class UsersService : AccountServiceBase, IUsersService
    {
        public UsersService(ITokenStore tokenStore, ServiceOptions serviceOptions)
            : base(tokenStore, serviceOptions)
        {
        }

        public async Task<User> GetMeAsync(CancellationToken cancellationToken)
        {
            var account = await OpenAccountAsync(cancellationToken);
            return new User { Id = StubServer.GetUserId(account.Username), Username = account.Username };
        }

        /// <summary>Accounts of the stand-in are never trials.</summary>
        public async Task<Subscription> GetSubscriptionAsync(CancellationToken cancellationToken)
        {
            await OpenAccountAsync(cancellationToken);
            return new Subscription();
        }

        public async Task<UserStorage> GetStorageAsync(CancellationToken cancellationToken)
        {
            var account = await OpenAccountAsync(cancellationToken);
            return account.Read(index => new UserStorage { Available = Math.Max(0, index.Quota - index.Files.Sum(f => f.Size)) });
        }
    }
}
