/*
 * Holds one Retlang channel per application event, so UI parts can publish and subscribe without
 * referencing each other. Every channel is created in the constructor and the setters are private,
 * so the set of channels is fixed for the life of an instance. Components share events only if
 * they share the same MessageBus object. Channels typed with EmptyMessage signal only that
 * something happened; the others carry a payload such as a job result, transfer statistics, a
 * notification or update details.
 */
using Retlang.Channels;
using Mellera.OnlineBackup.Common.Messaging;
using Mellera.OnlineBackup.Common.Messaging.Messages;
using Mellera.OnlineBackup.CommonUI.Messaging.Messages;

namespace Mellera.OnlineBackup.CommonUI.Messaging
{
    public class MessageBus : IUiMessageBus
    {
        #region Commands

        /// <summary>
        /// Signal-only events: subscribers learn that the event fired and nothing else, so any
        /// details must be fetched elsewhere.
        /// </summary>
        public IChannel<EmptyMessage> OnShutdown { get; private set; }
        public IChannel<EmptyMessage> OnUploadQueueChanged { get; private set; }
        public IChannel<EmptyMessage> OnBlackListChanged { get; private set; }
        public IChannel<EmptyMessage> OnDesertedFileListChanged { get; private set; }
        public IChannel<EmptyMessage> OnNetworkConnectionUp { get; private set; }
        public IChannel<EmptyMessage> OnNetworkConnectionDown { get; private set; }
        public IChannel<EmptyMessage> OnBackupSetChanged { get; private set; }
        public IChannel<EmptyMessage> OnBackupScheduleChanged { get; private set; }
        public IChannel<EmptyMessage> OnDeleteSettingsChanged { get; private set; }
        /// <summary>
        /// Events with data. Upload and download progress share the TransferStatisticsMessage type
        /// but are separate channels, so a subscriber to one never receives the other.
        /// </summary>
        public IChannel<ManagerStateChangedMessage> OnManagerStateChanged { get; private set; }
        public IChannel<UploadEndedMessage> OnUploadEnded { get; private set; }
        public IChannel<RestoreEndedMessage> OnRestoreEnded { get; private set; }
        public IChannel<BackupScanEndedMessage> OnBackupScanEnded { get; private set; }
        public IChannel<DeleteJobEndedMessage> OnDeleteJobEnded { get; private set; }
        /// <summary>
        /// Carries every NotificationMessage subclass on one channel; subscribers tell the kinds
        /// apart by runtime type.
        /// </summary>
        public IChannel<NotificationMessage> OnNotification { get; private set; }
        public IChannel<TransferStatisticsMessage> OnUploadProgressChanged { get; private set; }
        public IChannel<TransferStatisticsMessage> OnDownloadProgressChanged { get; private set; }
        public IChannel<ProgramUpdateFoundMessage> OnProgramUpdateFound { get; private set; }
        public IChannel<EmptyMessage> OnOpenMainWindow { get; private set; }

        #endregion

        /// <summary>
        /// All channels are created here, up front, so no channel property is null once
        /// construction finishes and publishing never needs a null check.
        /// </summary>
        public MessageBus()
        {
            OnShutdown = new Retlang.Channels.Channel<EmptyMessage>();
            OnUploadQueueChanged = new Retlang.Channels.Channel<EmptyMessage>();
            OnBlackListChanged = new Retlang.Channels.Channel<EmptyMessage>();
            OnDesertedFileListChanged = new Retlang.Channels.Channel<EmptyMessage>();
            OnNetworkConnectionUp = new Retlang.Channels.Channel<EmptyMessage>();
            OnNetworkConnectionDown = new Retlang.Channels.Channel<EmptyMessage>();
            OnBackupSetChanged = new Retlang.Channels.Channel<EmptyMessage>();
            OnBackupScheduleChanged = new Retlang.Channels.Channel<EmptyMessage>();
            OnDeleteSettingsChanged = new Retlang.Channels.Channel<EmptyMessage>();
            OnManagerStateChanged = new Retlang.Channels.Channel<ManagerStateChangedMessage>();
            OnUploadEnded = new Retlang.Channels.Channel<UploadEndedMessage>();
            OnRestoreEnded = new Retlang.Channels.Channel<RestoreEndedMessage>();
            OnBackupScanEnded = new Retlang.Channels.Channel<BackupScanEndedMessage>();
            OnDeleteJobEnded = new Retlang.Channels.Channel<DeleteJobEndedMessage>();
            OnNotification = new Retlang.Channels.Channel<NotificationMessage>();
            OnUploadProgressChanged = new Retlang.Channels.Channel<TransferStatisticsMessage>();
            OnDownloadProgressChanged = new Retlang.Channels.Channel<TransferStatisticsMessage>();
            OnProgramUpdateFound = new Retlang.Channels.Channel<ProgramUpdateFoundMessage>();
            OnOpenMainWindow = new Retlang.Channels.Channel<EmptyMessage>();
        }
    }
}
