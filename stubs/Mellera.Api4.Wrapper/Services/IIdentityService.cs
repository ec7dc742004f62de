// Stand-in for the vendor's Mellera.Api4.Wrapper web API client and its backup server (see README, "Stand-ins").
using System.Threading;
using System.Threading.Tasks;
using Mellera.Api4.Wrapper.Entities;

namespace Mellera.Api4.Wrapper.Services
{
    /// <summary>Browser sign-in (authorization code flow).</summary>
    public interface IIdentityService
    {
        string CreateAuthorizeUrl(string redirectUri, string username);

        Task<ITokenContainer> ExchangeAuthorizationCodeForTokenAsync(string authorizationCode, string redirectUri, CancellationToken cancellationToken);

        Task<IdentityToken> GetIdentityTokenAsync(string accessToken, CancellationToken cancellationToken);
    }
}
