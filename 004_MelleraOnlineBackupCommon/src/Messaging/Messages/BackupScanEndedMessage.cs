using Mellera.OnlineBackup.Common.Exceptions;

namespace Mellera.OnlineBackup.Common.Messaging.Messages
{
    /// <summary>
    /// A backup scan ended; Error is null when it succeeded.
    /// </summary>
    public class BackupScanEndedMessage
    {
        public BackupManagerException Error { get; }

        public BackupScanEndedMessage(BackupManagerException error)
        {
            Error = error;
        }
    }
}
