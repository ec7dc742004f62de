/*
 * Gets an OAuth-style authorization code by opening the identity service's authorize page in the
 * user's browser and waiting on a local HttpListener for the redirect that carries the code. The
 * semaphore lets only one attempt listen at a time. A new call first stops any listener still
 * running, which makes the earlier call fail with an aborted-listener error. The code is read from
 * the "code" query parameter of the first request received.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Mellera.Api4.Wrapper.Services;
using Mellera.OnlineBackup.CommonUI.Services.Exceptions;
using Mellera.OnlineBackup.CommonUI.Factories;

namespace Mellera.OnlineBackup.CommonUI.Views
{
    class AuthorizationCodeGetter
    {
        private readonly IIdentityService _identityService;
        private readonly ILoginConfiguration _configuration;
        private HttpListener _httpListener;
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);

        public AuthorizationCodeGetter(IIdentityService identityService, ILoginConfiguration configuration)
        {
            _identityService = identityService;
            _configuration = configuration;
        }

        public async Task<string> GetAuthorizationCode(string username, CancellationToken cancellationToken)
        {
            // Stopping here, before waiting, is what frees a pending call's hold on the semaphore:
            // its GetContextAsync fails with error 995, which becomes
            // HttpListenerAbortedException.
            _httpListener?.Stop();
            await _semaphore.WaitAsync(cancellationToken);
            try
            {
                using (_httpListener = new HttpListener())
                {
                    try
                    {
                        _httpListener.Prefixes.Add(_configuration.ListenerUrl);
                        _httpListener.Start();

                        // The listener is already started, so the browser's redirect cannot arrive
                        // before anything is listening.
                        LaunchAuthorizeUrl(username);
                        // Waits with no timeout, and the cancellation token is not passed; only
                        // stopping the listener ends this wait.
                        var context = await _httpListener.GetContextAsync();
                        // Ends the browser's request before the listener stops.
                        context.Response.Close();
                        // Returns null when the request's query has no "code" parameter.
                        return ExtractCodeFromRequest(context.Request);
                    }
                    finally
                    {
                        _httpListener?.Stop();
                        _httpListener = null;
                    }
                }
            }
            catch (HttpListenerException listenerException) when (listenerException.ErrorCode == 995)
            {
                throw new HttpListenerAbortedException("The HttpListener was aborted by another login action.", listenerException);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        private void LaunchAuthorizeUrl(string username)
        {
            var authorizeUrl = _identityService.CreateAuthorizeUrl(_configuration.RedirectUri, username);
            LaunchBrowser(authorizeUrl);
        }

        private static string ExtractCodeFromRequest(HttpListenerRequest request)
        {
            return request.QueryString.Get("code");
        }

        private void LaunchBrowser(string url)
        {
            // UseShellExecute makes the URL open in the default browser instead of being started
            // as an executable.
            Process.Start(new ProcessStartInfo()
            {
                FileName = url,
                UseShellExecute = true
            });
        }
    }
}
