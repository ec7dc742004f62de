/*
 * Groups a host name, a user name, a password and a backup set into one read-only view.
 */
namespace Mellera.OnlineBackup.Common.Entities
{
    public interface IOnlineBackupSetting
    {  
        string HostName { get; }
        string UserName { get; }
        string Password { get; }
        IBackupSet BackupSet { get; }
    }
}
