/*
 * A manager whose work is run on demand through an asynchronous call.
 */
using System.Threading.Tasks;

namespace Mellera.OnlineBackup.Core.Managers
{
    public interface IUploadManager : IManager
    {
        Task DoWork();
    }
}
