namespace Mellera.OnlineBackup.Common.Messaging.Messages
{
    /// <summary>
    /// A manager started or stopped working; subscribers read its new state themselves.
    /// </summary>
    public class ManagerStateChangedMessage
    {
        public ManagerType ManagerType { get; }

        public ManagerStateChangedMessage(ManagerType managerType)
        {
            ManagerType = managerType;
        }
    }
}
