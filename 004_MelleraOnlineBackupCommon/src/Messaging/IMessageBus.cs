/*
 * Gathers the application's publish and subscribe channels on one object. Each is a Retlang
 * IChannel<T>: a producer calls Publish, and consumers subscribe with a fiber that runs their
 * handler. EmptyMessage channels only signal that something happened, such as a change to the
 * upload queue or the network state. The others carry a typed payload, and upload and download
 * progress share TransferStatisticsMessage.
 */
using Retlang.Channels;
using Mellera.OnlineBackup.Common.Enumerators;
using Mellera.OnlineBackup.Common.Messaging.Messages;

namespace Mellera.OnlineBackup.Common.Messaging
{
    public interface IMessageBus
    {
        IChannel<EmptyMessage> OnShutdown { get; }
        IChannel<EmptyMessage> OnUploadQueueChanged { get; }
        IChannel<EmptyMessage> OnBlackListChanged { get; }
        IChannel<EmptyMessage> OnDesertedFileListChanged { get; }
        IChannel<EmptyMessage> OnNetworkConnectionUp { get; }
        IChannel<EmptyMessage> OnNetworkConnectionDown { get; }
        IChannel<ManagerStateChangedMessage> OnManagerStateChanged { get; }
        IChannel<EmptyMessage> OnBackupSetChanged { get; }
        IChannel<EmptyMessage> OnBackupScheduleChanged { get; }
        IChannel<EmptyMessage> OnDeleteSettingsChanged { get; }
        IChannel<UploadEndedMessage> OnUploadEnded { get; }
        IChannel<RestoreEndedMessage> OnRestoreEnded { get; }
        IChannel<BackupScanEndedMessage> OnBackupScanEnded { get; }
        IChannel<DeleteJobEndedMessage> OnDeleteJobEnded { get; }
        IChannel<TransferStatisticsMessage> OnUploadProgressChanged { get; }
        IChannel<TransferStatisticsMessage> OnDownloadProgressChanged { get; }
    }
}
