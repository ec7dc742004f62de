// Stand-in for the vendor's Mellera.Api4.Wrapper web API client and its backup server (see README, "Stand-ins").
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mellera.Api4.Wrapper.Configuration;
using Mellera.Api4.Wrapper.Entities;
using Mellera.Api4.Wrapper.Exceptions;
using Mellera.Api4.Wrapper.Local;

namespace Mellera.Api4.Wrapper.Services.Impl
{
    /// <summary>
    /// Plain sign-in stand-in: the authorize URL leads straight back to the program's listener with the
    /// username as code, any non-empty code gives a token for that name.
    /// </summary>
    public class IdentityService : IIdentityService
    {
        private readonly ServiceOptions m_ServiceOptions;

        public IdentityService(ServiceOptions serviceOptions)
        {
            m_ServiceOptions = serviceOptions;
        }

        public string CreateAuthorizeUrl(string redirectUri, string username)
        {
            // A server redirector carries the listener address in its redirect_uri parameter.
            var target = new Uri(redirectUri).Query.TrimStart('?').Split('&')
                .Where(p => p.StartsWith("redirect_uri=", StringComparison.Ordinal))
                .Select(p => Uri.UnescapeDataString(p.Substring("redirect_uri=".Length)))
                .FirstOrDefault() ?? redirectUri;
            var code = Uri.EscapeDataString(string.IsNullOrEmpty(username) ? "user" : username);
            return target + (target.Contains('?') ? "&" : "?") + "code=" + code;
        }

        public Task<ITokenContainer> ExchangeAuthorizationCodeForTokenAsync(string authorizationCode, string redirectUri, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(authorizationCode))
            {
                throw new ApiException(StatusCode.AuthenticationError, "No authorization code.");
            }
            return Task.FromResult<ITokenContainer>(new TokenContainer { AccessToken = StubServer.TokenPrefix + authorizationCode });
        }

        public Task<IdentityToken> GetIdentityTokenAsync(string accessToken, CancellationToken cancellationToken)
        {
            if (StubServer.GetUsername(accessToken) == null)
            {
                throw new ApiException(StatusCode.Unauthorized, "Invalid token.");
            }
            var root = Path.GetFullPath(StubServer.GetRoot(m_ServiceOptions));
            return Task.FromResult(new IdentityToken { WebUrlApi = new Uri(Path.TrimEndingDirectorySeparator(root) + Path.DirectorySeparatorChar).AbsoluteUri });
        }

        private sealed class TokenContainer : ITokenContainer
        {
            public string AccessToken { get; set; }
        }
    }
}
