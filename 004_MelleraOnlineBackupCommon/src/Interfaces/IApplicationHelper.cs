/*
 * Declares the application-level settings and process helpers. Most settings come as an async Get
 * and Set pair over one value, each taking a CancellationToken. A few, such as the temporary
 * password, also have a Remove method. Besides settings, it builds a default backup schedule,
 * returns the local application data folder, sets the UI culture and starts the main client or the
 * restore client.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Enumerators;

namespace Mellera.OnlineBackup.Common.Interfaces
{
    public interface IApplicationHelper
    {
        /// <summary>
        /// The type is IEnumerable&lt;BlackListReason&gt;, so callers can enumerate it or test
        /// membership with Contains but cannot add reasons through this property.
        /// </summary>
        IEnumerable<BlackListReason> CrucialReasonsList { get; }
        bool IsAutostart { get; set; }
        bool IsDeveloperMode { get; set; }
        /// <summary>
        /// A default(CancellationToken) argument is CancellationToken.None, which can never be
        /// cancelled, so a caller that omits the token makes an uncancellable call. Methods with no
        /// default force the caller to pass a token.
        /// </summary>
        Task DeleteApplicationSettingsAsync(CancellationToken cancellationToken = default(CancellationToken));
        Task EmptyFileListsAsync(CancellationToken cancellationToken);
        /// <summary>
        /// Returns synchronously, so its result can be passed straight to SetBackupScheduleAsync
        /// without awaiting.
        /// </summary>
        IBackupSchedule GenerateDefaultBackupSchedule();
        Task<Guid> GetAccountIdAsync(CancellationToken cancellationToken);
        Task<bool> GetAutoStartAsync(CancellationToken cancellationToken);
        Task<IBackupSchedule> GetBackupScheduleAsync(CancellationToken cancellationToken);
        Task<IBackupSet> GetBackupSetAsync(CancellationToken cancellationToken);
        Task<Version> GetDatabaseVersionAsync(CancellationToken cancellationToken);
        Task<bool> GetDebugModeAsync(CancellationToken cancellationToken);
        /// <summary>
        /// The limits here are int, while IPolicy.MaxUploadLimit and MaxDownloadLimit are long.
        /// Passing a policy value to SetUploadLimitAsync or SetDownloadLimitAsync therefore needs
        /// an explicit cast, and values above 2,147,483,647 do not fit.
        /// </summary>
        Task<int> GetDownloadLimitAsync(CancellationToken cancellationToken);
        Task<string> GetHostnameAsync(CancellationToken cancellationToken);
        Task<bool> GetIsAutomaticDeleteActiveAsync(IPolicy policy, CancellationToken cancellationToken);
        Task<bool> GetIsResourceOwnerFlowAsync(CancellationToken cancellationToken = default(CancellationToken));
        string GetLocalAppDataDirectory();
        Task<IProxySetting> GetProxySettingsAsync(CancellationToken cancellationToken = default(CancellationToken));
        Task<int> GetSelectedAutomaticDeleteSettingAsync(IPolicy policy, CancellationToken cancellationToken);
        /// <summary>
        /// IPolicy.AutomaticDeleteAvailableSettings is an IList&lt;int&gt;, which is also an
        /// IEnumerable&lt;int&gt;, so a caller holding a policy can use either overload.
        /// </summary>
        Task<int> GetSelectedAutomaticDeleteSettingAsync(IEnumerable<int> availableDeleteSettings, CancellationToken cancellationToken);
        Task<bool> GetShowNotificationAsync(CancellationToken cancellationToken);
        Task<string> GetSupportUrlAsync(CancellationToken cancellationToken = default(CancellationToken));
        Task<string> GetTemporaryPasswordAsync(CancellationToken cancellationToken);
        Task<int> GetUploadLimitAsync(CancellationToken cancellationToken);
        Task<string> GetUsernameAsync(CancellationToken cancellationToken = default(CancellationToken));
        Task RemoveAllBackupSetsAsync(CancellationToken cancellationToken);
        Task RemoveAppSettingsAsync(CancellationToken cancellationToken);
        Task RemoveTemporaryPasswordAsync(CancellationToken cancellationToken);
        Task SetAccountIdAsync(Guid value, CancellationToken cancellationToken);
        Task SetRestoreLicenseIdAsync(Guid licId, CancellationToken cancellationToken = default(CancellationToken));
        Task<Guid> GetRestoreLicenseIdAsync(CancellationToken cancellationToken = default(CancellationToken));
        Task SetAutostartAsync(bool value, CancellationToken cancellationToken);
        Task SetBackupScheduleAsync(IBackupSchedule backupSchedule, CancellationToken cancellationToken);
        Task SetBackupSetAsync(IBackupSet backupSet, CancellationToken cancellationToken);
        void SetCulture(string language);
        Task SetDatabaseVersionAsync(Version version, CancellationToken cancellationToken);
        Task SetDebugModeAsync(bool value, CancellationToken cancellationToken);
        Task SetDownloadLimitAsync(int limit, CancellationToken cancellationToken);
        Task SetHostnameAsync(string value, CancellationToken cancellationToken);
        Task SetIsAutomaticDeleteActiveAsync(bool value, CancellationToken cancellationToken);
        Task SetIsResourceOwnerFlowAsync(bool value, CancellationToken cancellationToken);
        Task SetProxySettingsAsync(IProxySetting proxySetting, CancellationToken cancellationToken);
        Task SetSelectedAutomaticDeleteSettingAsync(int limit, CancellationToken cancellationToken);
        Task SetShowNotificationAsync(bool value, CancellationToken cancellationToken);
        Task SetSupportUrlAsync(string value, CancellationToken cancellationToken = default(CancellationToken));
        Task SetTemporaryPasswordAsync(string value, CancellationToken cancellationToken);
        Task SetUploadLimitAsync(int limit, CancellationToken cancellationToken);
        Task SetUsernameAsync(string value, CancellationToken cancellationToken);
        void StartMainClient();
        void StartRestoreClient();
        /// <summary>
        /// This overload takes a host name and credentials as plain strings, the same three values
        /// IOnlineBackupSetting exposes as HostName, UserName and Password.
        /// </summary>
        void StartRestoreClient(string hostname, string username, string password);
    }
}
