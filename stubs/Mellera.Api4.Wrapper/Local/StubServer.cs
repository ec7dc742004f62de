// Stand-in for the vendor's Mellera.Api4.Wrapper web API client and its backup server (see README, "Stand-ins").
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Mellera.Api4.Wrapper.Configuration;
using Mellera.Api4.Wrapper.Exceptions;
using Mellera.Api4.Wrapper.Services;

namespace Mellera.Api4.Wrapper.Local
{
    /// <summary>
    /// The stand-in server: where its data folder is, who a token belongs to, and the calls only tests make.
    /// </summary>
    internal static class StubServer
    {
        internal const string RootVariable = "MELLERA_API4_STUB_ROOT";
        internal const string TokenPrefix = "api4stub:";

        /// <summary>BaseUri when it is a file: URI, else MELLERA_API4_STUB_ROOT, else a folder under LocalApplicationData.</summary>
        internal static string GetRoot(ServiceOptions serviceOptions)
        {
            if (serviceOptions?.BaseUri != null && serviceOptions.BaseUri.IsAbsoluteUri && serviceOptions.BaseUri.IsFile)
            {
                return serviceOptions.BaseUri.LocalPath;
            }
            var root = Environment.GetEnvironmentVariable(RootVariable);
            if (!string.IsNullOrEmpty(root))
            {
                return root;
            }
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Mellera.Api4.Stub");
        }

        /// <summary>The user's id: stable for a username, different between usernames.</summary>
        internal static Guid GetUserId(string username)
        {
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(username.ToLowerInvariant()));
            return new Guid(hash.AsSpan(0, 16));
        }

        /// <summary>The username a token stands for, or null when it is no token of this server.</summary>
        internal static string GetUsername(string accessToken)
        {
            if (accessToken == null || !accessToken.StartsWith(TokenPrefix, StringComparison.Ordinal) || accessToken.Length == TokenPrefix.Length)
            {
                return null;
            }
            return accessToken.Substring(TokenPrefix.Length);
        }

        /// <summary>The signed-in user's account; Unauthorized when the token store holds no valid token.</summary>
        internal static async Task<AccountStore> OpenAccountAsync(ITokenStore tokenStore, ServiceOptions serviceOptions, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var token = await tokenStore.GetAsync(cancellationToken);
            var username = GetUsername(token?.AccessToken);
            if (username == null)
            {
                throw new ApiException(StatusCode.Unauthorized, "Not signed in.");
            }
            return new AccountStore(GetRoot(serviceOptions), username);
        }

        /// <summary>
        /// Free licences, by account folder. They live in this process only, so no data file, setting or start
        /// argument grants one: only a test's own call to AddFreeLicence does.
        /// </summary>
        private static readonly Dictionary<string, int> s_FreeLicences = new Dictionary<string, int>();

        /// <summary>Test only: gives the account one more free licence.</summary>
        internal static void AddFreeLicence(ServiceOptions serviceOptions, string username)
        {
            var folder = new AccountStore(GetRoot(serviceOptions), username).Folder;
            lock (s_FreeLicences)
                s_FreeLicences[folder] = s_FreeLicences.GetValueOrDefault(folder) + 1;
        }

        /// <summary>Uses up one of the account's free licences; false when it holds none.</summary>
        internal static bool TakeFreeLicence(AccountStore account)
        {
            lock (s_FreeLicences)
            {
                if (s_FreeLicences.GetValueOrDefault(account.Folder) <= 0)
                    return false;
                s_FreeLicences[account.Folder]--;
                return true;
            }
        }

        /// <summary>Test only: sets how many bytes the account may hold.</summary>
        internal static void SetStorageQuota(ServiceOptions serviceOptions, string username, long bytes)
        {
            new AccountStore(GetRoot(serviceOptions), username).Write(index => index.Quota = bytes);
        }
    }
}
