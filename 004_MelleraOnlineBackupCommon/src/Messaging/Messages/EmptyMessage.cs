namespace Mellera.OnlineBackup.Common.Messaging.Messages
{
    /// <summary>
    /// A message that carries nothing; it only signals that something happened.
    /// </summary>
    public class EmptyMessage
    {
    }
}
