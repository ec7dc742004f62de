/*
 * Signs a user in by getting an authorization code through the browser, exchanging it for a token,
 * and then saving the new host, token and account id. The saving steps run inside an ambient
 * TransactionScope, so they commit together only when every step succeeds, as far as the helpers
 * and stores enlist in it. A sign-in that resolves to a different account than the stored one is
 * rejected with LoggedInToOtherAccountException. The shared ServiceOptions.BaseUri is switched to
 * the host from the identity token before the user lookup and restored if saving fails.
 */
using Mellera.Api4.Wrapper.Configuration;
using Mellera.Api4.Wrapper.Services;
using Mellera.OnlineBackup.CommonUI.Factories;
using Mellera.OnlineBackup.CommonUI.Services.Exceptions;
using Mellera.OnlineBackup.Common.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;

namespace Mellera.OnlineBackup.CommonUI.Views
{
    class LoginService : ILoginService
    {
        #region private fields

        private readonly ILoginConfiguration _configuration;
        private readonly ITokenStore _tokenStore;
        private readonly IIdentityService _identityService;
        private readonly IUsersService _usersService;
        private readonly AuthorizationCodeGetter _authCodeGetter;
        private readonly IApplicationHelper _applicationHelper;
        private readonly ServiceOptions _serviceOptions;

        #endregion

        public LoginService(ITokenStore tokenStore, IIdentityService identityService, IUsersService usersService, IApplicationHelper applicationHelper, ILoginConfigurationFactory loginConfigurationFactory, ServiceOptions serviceOptions)
        {
            _tokenStore = tokenStore;
            _identityService = identityService;
            _usersService = usersService;
            _applicationHelper = applicationHelper;
            _serviceOptions = serviceOptions;

            // The configuration is created once and shared with the code getter, so both use the
            // same listener URL and redirect URI.
            _configuration = loginConfigurationFactory.Create();
            _authCodeGetter = new AuthorizationCodeGetter(_identityService, _configuration);
        }

        public async Task<bool> Login(string username, CancellationToken cancellationToken)
        {
            // Any failure in the listener, the token exchange or the saving steps propagates; the
            // method never returns false.
            string authorizationCode = await _authCodeGetter.GetAuthorizationCode(username, cancellationToken);
            var token = await _identityService.ExchangeAuthorizationCodeForTokenAsync(authorizationCode, _configuration.RedirectUri, cancellationToken);

            await UpdateApplicationConfiguration(token, cancellationToken);
            return true;
        }

        private async Task UpdateApplicationConfiguration(ITokenContainer token, CancellationToken cancellationToken)
        {
            // The async flow option is required for the ambient transaction to follow execution
            // across the awaits below.
            using (var tx = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                await _applicationHelper.SetIsResourceOwnerFlowAsync(false, cancellationToken);

                var identityToken = await _identityService.GetIdentityTokenAsync(token.AccessToken, cancellationToken);
                var apiUrl = identityToken.WebUrlApi;
                await _applicationHelper.SetHostnameAsync(apiUrl, cancellationToken);
                // BaseUri is updated before the user lookup, so GetMeAsync calls the host returned
                // in the identity token; a failed sign-in sets it back.
                var previousBaseUri = _serviceOptions.BaseUri;
                _serviceOptions.BaseUri = new Uri(apiUrl);

                try
                {
                    await SaveToken(token, cancellationToken);
                }
                catch
                {
                    _serviceOptions.BaseUri = previousBaseUri;
                    throw;
                }

                // Reached only when SaveToken succeeded; leaving the scope without Complete rolls
                // the transaction back.
                tx.Complete();
            }
        }

        private async Task SaveToken(ITokenContainer token, CancellationToken cancellationToken)
        {
            await _tokenStore.SaveAsync(token, cancellationToken);

            var newUserId = (await _usersService.GetMeAsync(cancellationToken)).Id;

            if (!await IsNewUserSameAsPreviousOne(newUserId, cancellationToken))
            {
                throw new LoggedInToOtherAccountException();
            }

            // The account id is written only after the same-account check passes.
            await _applicationHelper.SetAccountIdAsync(newUserId, cancellationToken);
        }

        private async Task<bool> IsNewUserSameAsPreviousOne(Guid newUserId, CancellationToken cancellationToken)
        {
            var prevAccountId = await _applicationHelper.GetAccountIdAsync(cancellationToken);
            // Example: a stored id of Guid.Empty, meaning no earlier account, accepts anyone.
            // Stored X with new X passes, and stored X with new Y returns false, so SaveToken
            // throws.
            if (prevAccountId == Guid.Empty)
            {
                return true;
            }

            return (prevAccountId == newUserId);
        }
    }
}
