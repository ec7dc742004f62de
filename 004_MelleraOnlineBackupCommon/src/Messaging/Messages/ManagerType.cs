/*
 * Names the four managers. Upload, Restore and Delete are aliases that share those managers'
 * values.
 */
namespace Mellera.OnlineBackup.Common.Messaging.Messages
{
    public enum ManagerType { UploadManager, BackupManager, RestoreManager, DeleteManager,
        Upload = UploadManager, Restore = RestoreManager, Delete = DeleteManager }
}
