namespace Mellera.OnlineBackup.CommonUI.Managers
{
    public interface IShutdownManager
    {
        /// <summary>
        /// Starts listening for shutdown requests on this machine's loopback address at the port.
        /// </summary>
        void Start(int backlog, int port);
    }
}
