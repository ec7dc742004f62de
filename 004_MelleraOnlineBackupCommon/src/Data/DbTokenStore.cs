/*
 * Implements the API wrapper's token store on top of the settings DAO, keeping the access token as
 * one AppSettings row under a fixed key. Reading wraps the stored string in a private container.
 * Saving writes only the AccessToken string, and deleting removes the row.
 */
using System.Threading;
using System.Threading.Tasks;
using Mellera.Api4.Wrapper.Services;
using Mellera.OnlineBackup.Common.Dao;

namespace Mellera.OnlineBackup.Common.Data
{
    /// <summary>
    /// Keeps the sign-in token in the local database (AppSettings), so the main app, the restore
    /// client and the background backup share it.
    /// </summary>
    public class DbTokenStore : ITokenStore
    {
        private const string TokenKey = "AccessToken";

        private readonly IAppSettingDao m_AppSettingDao;

        public DbTokenStore(IAppSettingDao appSettingDao)
        {
            m_AppSettingDao = appSettingDao;
        }

        public async Task<ITokenContainer> GetAsync(CancellationToken cancellationToken = default)
        {
            string accessToken = await m_AppSettingDao.GetAsync(TokenKey, cancellationToken);

            // A missing row yields null rather than an empty container, so callers can tell "no
            // token saved" apart from a stored value.
            return accessToken == null ? null : new TokenContainer(accessToken);
        }

        public Task SaveAsync(ITokenContainer token, CancellationToken cancellationToken)
        {
            // Only AccessToken is written; a null token throws here before the DAO is reached.
            return m_AppSettingDao.SaveAsync(TokenKey, token.AccessToken, cancellationToken);
        }

        public Task DeleteAsync(CancellationToken cancellationToken = default)
        {
            return m_AppSettingDao.DeleteAsync(TokenKey, cancellationToken);
        }

        /// <summary>
        /// Minimal read-only container returned by GetAsync; its token is fixed at construction.
        /// </summary>
        private class TokenContainer : ITokenContainer
        {
            public string AccessToken { get; }

            public TokenContainer(string accessToken)
            {
                AccessToken = accessToken;
            }
        }
    }
}
