/*
 * Defines the notifications sent on the OnNotification channel as subclasses of one abstract base,
 * so a single channel carries every kind and receivers tell them apart by type. Only the paused
 * and trial-info kinds carry data, each a number set once in the constructor.
 */
namespace Mellera.OnlineBackup.CommonUI.Messaging.Messages
{
    /// <summary>
    /// Abstract and empty, so only its concrete subclasses can be published.
    /// </summary>
    public abstract class NotificationMessage
    {
    }

    public class ApplicationStartedNotificationMessage : NotificationMessage
    {
    }

    public class ApplicationPausedNotificationMessage : NotificationMessage
    {
        /// <summary>
        /// The pause length in minutes, stored as given with no range check.
        /// </summary>
        public int Minutes { get; private set; }

        public ApplicationPausedNotificationMessage(int minutes)
        {
            Minutes = minutes;
        }
    }

    public class TrialEndedNotificationMessage : NotificationMessage
    {
    }

    public class UploadFinishedSuccessfulyNotificationMessage : NotificationMessage
    {
    }

    public class UploadFinishedWithErrorsNotificationMessage : NotificationMessage
    {
    }

    public class InsufficientStorageNotificationMessage : NotificationMessage
    {
    }

    public class TrialInfoNotificationMessage : NotificationMessage
    {
        public int DaysLeft { get; private set; }

        public TrialInfoNotificationMessage(int daysLeft)
        {
            DaysLeft = daysLeft;
        }
    }
}
