/*
 * Payload for the update-found event, carrying only whether the update is mandatory.
 */
namespace Mellera.OnlineBackup.CommonUI.Messaging.Messages
{
    public class ProgramUpdateFoundMessage
    {
        public bool IsMandatory { get; private set; }

        public ProgramUpdateFoundMessage(bool mandatory)
        {
            IsMandatory = mandatory;
        }
    }
}
