namespace Mellera.OnlineBackup.Common.Utils.Throttling
{
    /// <summary>
    /// The transfer limit every ThrottledStream of the process keeps to.
    /// </summary>
    public class NetworkThrottling
    {
        public static NetworkThrottling Instance { get; } = new NetworkThrottling();

        /// <summary>
        /// Bytes a second; zero or less means no limit.
        /// </summary>
        public long MaxTransferSpeed { get; set; }

        private NetworkThrottling()
        {
        }
    }
}
