using Mellera.OnlineBackup.Common.Exceptions;

namespace Mellera.OnlineBackup.Common.Messaging.Messages
{
    /// <summary>
    /// An upload run ended after UploadedItems items; Error is null when it succeeded.
    /// </summary>
    public class UploadEndedMessage
    {
        public int UploadedItems { get; }
        public UploadManagerException Error { get; }

        public UploadEndedMessage(int uploadedItems, UploadManagerException error)
        {
            UploadedItems = uploadedItems;
            Error = error;
        }
    }
}
