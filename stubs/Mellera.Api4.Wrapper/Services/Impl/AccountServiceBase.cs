// Stand-in for the vendor's Mellera.Api4.Wrapper web API client and its backup server (see README, "Stand-ins").
using System.Threading;
using System.Threading.Tasks;
using Mellera.Api4.Wrapper.Configuration;
using Mellera.Api4.Wrapper.Local;

namespace Mellera.Api4.Wrapper.Services.Impl
{
    /// <summary>
    /// A service that works on the signed-in account's data (from the token in ITokenStore).
    /// </summary>
    public abstract class AccountServiceBase
    {
        private readonly ITokenStore m_TokenStore;
        private readonly ServiceOptions m_ServiceOptions;

        protected AccountServiceBase(ITokenStore tokenStore, ServiceOptions serviceOptions)
        {
            m_TokenStore = tokenStore;
            m_ServiceOptions = serviceOptions;
        }

        private protected Task<AccountStore> OpenAccountAsync(CancellationToken cancellationToken)
        {
            return StubServer.OpenAccountAsync(m_TokenStore, m_ServiceOptions, cancellationToken);
        }
    }
}
