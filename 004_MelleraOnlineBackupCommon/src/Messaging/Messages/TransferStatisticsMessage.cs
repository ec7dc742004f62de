namespace Mellera.OnlineBackup.Common.Messaging.Messages
{
    /// <summary>
    /// Progress of an upload or restore: the queue left and the file being transferred.
    /// </summary>
    public class TransferStatisticsMessage
    {
        public int ItemsInQueue { get; set; }
        public long QueueSize { get; set; }
        public string CurrentFilePath { get; set; }
        public long CurrentFileTransferredData { get; set; }
        public long CurrentFileTotalSize { get; set; }
    }
}
