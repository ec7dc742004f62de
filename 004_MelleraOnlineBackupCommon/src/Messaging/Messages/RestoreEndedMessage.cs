using Mellera.OnlineBackup.Common.Exceptions;

namespace Mellera.OnlineBackup.Common.Messaging.Messages
{
    /// <summary>
    /// A restore run ended after RestoredItems items; Error is null when it succeeded.
    /// </summary>
    public class RestoreEndedMessage
    {
        public int RestoredItems { get; }
        public RestoreManagerException Error { get; }

        public RestoreEndedMessage(int restoredItems, RestoreManagerException error)
        {
            RestoredItems = restoredItems;
            Error = error;
        }
    }
}
