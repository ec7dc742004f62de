// Stand-in for the vendor's Mellera.Api4.Wrapper web API client and its backup server (see README, "Stand-ins").
using System.Threading;
using System.Threading.Tasks;

namespace Mellera.Api4.Wrapper.Services
{
    /// <summary>Keeps the signed-in user's token; GetAsync returns null when nobody is signed in.</summary>
    public interface ITokenStore
    {
        Task<ITokenContainer> GetAsync(CancellationToken cancellationToken = default);

        Task SaveAsync(ITokenContainer token, CancellationToken cancellationToken);

        Task DeleteAsync(CancellationToken cancellationToken = default);
    }

    public interface ITokenContainer
    {
        string AccessToken { get; }
    }

    /// <summary>The OAuth client the identity service signs in for.</summary>
    public interface IClient
    {
    }
}
