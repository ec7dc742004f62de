using Mellera.OnlineBackup.Common.Exceptions;

namespace Mellera.OnlineBackup.Common.Messaging.Messages
{
    /// <summary>
    /// A delete job ended; Error is null when it succeeded.
    /// </summary>
    public class DeleteJobEndedMessage
    {
        public DeleteManagerException Error { get; }

        public DeleteJobEndedMessage(DeleteManagerException error)
        {
            Error = error;
        }
    }
}
