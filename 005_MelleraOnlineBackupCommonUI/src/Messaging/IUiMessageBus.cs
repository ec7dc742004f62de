using Retlang.Channels;
using Mellera.OnlineBackup.Common.Messaging;
using Mellera.OnlineBackup.Common.Messaging.Messages;
using Mellera.OnlineBackup.CommonUI.Messaging.Messages;

namespace Mellera.OnlineBackup.CommonUI.Messaging
{
    /// <summary>
    /// The message bus plus the channels only the user interface uses.
    /// </summary>
    public interface IUiMessageBus : IMessageBus
    {
        IChannel<NotificationMessage> OnNotification { get; }
        IChannel<ProgramUpdateFoundMessage> OnProgramUpdateFound { get; }
        IChannel<EmptyMessage> OnOpenMainWindow { get; }
    }
}
