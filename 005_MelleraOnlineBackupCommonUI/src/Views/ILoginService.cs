using System.Threading;
using System.Threading.Tasks;

namespace Mellera.OnlineBackup.CommonUI.Views
{
    public interface ILoginService
    {
        /// <summary>
        /// Signs in through the browser and stores the token, host and account id; true on success.
        /// </summary>
        Task<bool> Login(string username, CancellationToken cancellationToken);
    }
}
